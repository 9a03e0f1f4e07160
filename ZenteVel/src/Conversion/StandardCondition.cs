/*
 * Decides whether a conversion applies from how the memory-map versions of the current and new
 * configurations relate to one stored version list, under the comparison kind chosen at
 * construction. In every case the Current test and the New test sit on opposite sides of the same
 * boundary, so the rule fires only when a change crosses that boundary and not when both
 * configurations are on the same side. Any comparison kind not listed yields false.
 */
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Versioning;

namespace ZenteVel.Conversion
{
    public class StandardCondition : ConversionCondition
    {
        #region Fields (2) 

        private ToMemMapVersionCondition _Condition;
        private List<FwVersion> _ToMemMapVer;

        #endregion Fields 

        #region Constructors (1) 

        public StandardCondition(List<FwVersion> ToMemMapVer, ToMemMapVersionCondition Condition)
        {
            _ToMemMapVer = ToMemMapVer;
            _Condition = Condition;
        }

        #endregion Constructors 

        #region Methods (1) 
        // Public Methods (1) 

        public override bool Check(ConfigXmlInfo Current, ConfigXmlInfo New)
        {
            switch (_Condition)
            {
                case (ToMemMapVersionCondition.Equal):
                    // Equal: the current configuration supports none of the listed versions and
                    // the new one supports them, so the pair is entering the listed versions.
                    if (Current.DoesNotSupportAnyOfTheseMemMapVersions(_ToMemMapVer) &&
                        New.SupportsMemMapVersion(_ToMemMapVer))
                        return true;

                    return false;

                case (ToMemMapVersionCondition.NotEqual):
                    // NotEqual mirrors Equal: the current configuration supports the listed
                    // versions and the new one supports none of them, so the pair is leaving.
                    if (Current.SupportsMemMapVersion(_ToMemMapVer) &&
                        New.DoesNotSupportAnyOfTheseMemMapVersions(_ToMemMapVer))
                        return true;

                    return false;

                case (ToMemMapVersionCondition.GreaterOrEqual):
                    // The Current test (LessThan) is the complement of the New test
                    // (GreaterThanOrEqualTo), so a pair already at or above the listed versions on
                    // both sides is rejected.
                    if (Current.MemMapVersionsLessThanThese(_ToMemMapVer) &&
                        New.MemMapVersionsGreaterThanOrEqualToThese(_ToMemMapVer))
                        return true;

                    return false;

                case (ToMemMapVersionCondition.Greater):
                    // Here the boundary excludes the listed versions: the current configuration
                    // must be at or below them and the new one strictly above them.
                    if (Current.MemMapVersionsLessThanOrEqualToThese(_ToMemMapVer) &&
                        New.MemMapVersionsGreaterThanThese(_ToMemMapVer))
                        return true;

                    return false;

                case (ToMemMapVersionCondition.LessOrEqual):
                    // The downward counterpart of Greater: the current configuration is above the
                    // listed versions and the new one is at or below them.
                    if (Current.MemMapVersionsGreaterThanThese(_ToMemMapVer) &&
                        New.MemMapVersionsLessThanOrEqualToThese(_ToMemMapVer))
                        return true;

                    return false;

                case (ToMemMapVersionCondition.Less):
                    // The downward counterpart of GreaterOrEqual: the current configuration is at
                    // or above the listed versions and the new one is strictly below them.
                    if (Current.MemMapVersionsGreaterThanOrEqualToThese(_ToMemMapVer) &&
                        New.MemMapVersionsLessThanThese(_ToMemMapVer))
                        return true;

                    return false;

                default:
                    return false;

            }
        }

        #endregion Methods 
    }
}
