using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenteVel.Versioning
{
    /// <summary>
    /// Defines Firmware version that uses the notation MM.mm.rr where M = Major, m = minor, r = revision.
    /// </summary>
    /// <remarks>
    /// <para>There are no limitations about the format of the version string for display.  You can display the version string in any format you want, but compares need to use the MM.mm.rr format.</para>
    /// 
    /// <para>If the format of the version is in any way undefined, tests will fail without an exception by <see cref="IsValid"/> returning false.</para>
    /// </remarks>
    public class FwVersion : IEquatable<FwVersion>, IComparable<FwVersion>
    {
        /// <summary>
        /// Major and minor are always set, either by a constructor or by a successful parse, while
        /// the revision stays null when only two parts are given.
        /// </summary>
        private byte _Major;
        private byte _Minor;
        private byte? _Revision;

        /// <summary>
        /// Create a list of <see cref="FwVersion"/> versions from the string collection.
        /// </summary>
        /// <param name="Versions">The string list that should be parsed into <see cref="FwVersion"/>'s.</param>
        /// <remarks>If the string is not formatted to <see cref="FwVersion"/>'s format, the output will be all invalid instances.</remarks>
        public static List<FwVersion> Create(List<string> Versions)
        {
            if (Versions == null) throw new ArgumentNullException(nameof(Versions));

            List<FwVersion> Output = new List<FwVersion>(Versions.Count);
            foreach(string Version in Versions)
            {
                Output.Add(new FwVersion(Version));
            }
            return Output;
        }

        /// <summary>
        /// Create a list of version strings from the <see cref="FwVersion"/> collection.
        /// </summary>
        /// <param name="Versions">The <see cref="FwVersion"/> list that should be converted to strings.</param>
        public static List<string> Create(List<FwVersion> Versions)
        {
            if (Versions == null) throw new ArgumentNullException(nameof(Versions));

            List<string> Output = new List<string>(Versions.Count);
            foreach (FwVersion Version in Versions)
            {
                Output.Add(Version.ToString());
            }
            return Output;
        }

        /// <summary>
        /// An instance starts out valid, so the default and numeric constructors never report
        /// invalid; only a failed parse clears this flag.
        /// </summary>
        private bool _IsValid = true;

        /// <summary>
        /// Default constructor using the MM.mm.rr format.
        /// </summary>
        public FwVersion() { }

        /// <summary>
        /// This constructor should be avoided wherever possible.
        /// </summary>
        /// <param name="Fw">Sets the version using an unsafe string.</param>
        /// <remarks>Stick to the MM.mm.rr format as ASCII.</remarks>
        public FwVersion(string Fw)
        {
            Process(Fw);
        }

        /// <summary>
        /// Constructor for explicit setting of the firmware version.
        /// </summary>
        /// <param name="Major">The major version.</param>
        /// <param name="Minor">The minor version.</param>
        /// <remarks>Use the <see cref="IsValid"/> to check if the outcome was a version that was valid.  Overflowing will cause overflows of the versions, so use caution.</remarks>
        public FwVersion(byte Major, byte Minor)
        {
            _Major = Major;
            _Minor = Minor;
        }

        /// <summary>
        /// Constructor for explicit setting of the firmware version.
        /// </summary>
        /// <param name="Major">The major version.</param>
        /// <param name="Minor">The minor version.</param>
        /// <param name="Revision">The revision version.</param>
        /// <remarks>Use the <see cref="IsValid"/> to check if the outcome was a version that was valid.  Overflowing will cause overflows of the versions, so use caution.</remarks>
        public FwVersion(byte Major, byte Minor, byte Revision)
        {
            _Major = Major;
            _Minor = Minor;
            _Revision = Revision;
        }

        /// <summary>
        /// Indicates if the version string was a valid MM.mm.rr or MM.mm format.
        /// </summary>
        public bool IsValid
        {
            get { return _IsValid; }
        }

        /// <summary>
        /// Indicates if this version has a revision associated with it.
        /// </summary>
        public bool HasRevision
        {
            get { return _Revision != null; }
        }

        /// <summary>
        /// Determines if the object passed in is equal to the current instance..
        /// </summary>
        /// <param name="Obj">The object to compare versions to.</param>
        public override bool Equals(object Obj)
        {
            if (Obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, Obj))
            {
                return true;
            }

            if (Obj.GetType() != this.GetType())
            {
                return false;
            }

            return IsEqual(Obj as FwVersion);
        }

        /// <summary>
        /// Generates a hashcode for the current instance.
        /// </summary>
        public override int GetHashCode()
        {
            // The revision stays out of the hash, because equality ignores a missing revision:
            // 1.02 equals 1.02.03, so both must hash alike.
            return unchecked((((13 * 23) + _Major.GetHashCode()) * 23) + _Minor.GetHashCode());
        }

        /// <summary>
        /// Gets a Version string in the format "x.xx.xx" with the leading zeros as required.
        /// </summary>
        public override string ToString()
        {
            // Example: major 1, minor 2, revision 3 prints "1.02.03", while major 1, minor 2 with
            // no revision prints "1.02".
            return _Major.ToString(CultureInfo.InvariantCulture) + "." + string.Format(CultureInfo.InvariantCulture, "{0:d2}", _Minor) + (_Revision != null ? "." + string.Format(CultureInfo.InvariantCulture, "{0:d2}", _Revision) : "");
        }

        /// <summary>
        /// Determines if this version is equal to the one passed.
        /// </summary>
        /// <param name="VersionToCompare">The version to compare.</param>
        public bool IsEqual(FwVersion VersionToCompare)
        {
            if (VersionToCompare is null) return false;
            if (_Major != VersionToCompare._Major || _Minor != VersionToCompare._Minor) return false;
            // When either side has no revision, only major and minor are compared, so 1.02 equals
            // both 1.02.00 and 1.02.05.
            if (_Revision != null && VersionToCompare._Revision != null)
            {
                if (_Revision.Value != VersionToCompare._Revision.Value) return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if this version is not equal to the one passed.
        /// </summary>
        /// <param name="VersionToCompare">The version to compare.</param>
        public bool IsNotEqual(FwVersion VersionToCompare)
        {
            return !IsEqual(VersionToCompare);
        }

        /// <summary>
        /// Determines if this version is greater than or equal to the one passed.
        /// </summary>
        /// <param name="VersionToCompare">The version to compare.</param>
        public bool IsEqualToOrGreaterThan(FwVersion VersionToCompare)
        {
            if (VersionToCompare is null) return false;
            // The comparison value counts a missing revision as 0, so ordering treats 1.02 as
            // 1.02.00 while IsEqual ignores the revision.
            if (CreateComparisonValue() < VersionToCompare.CreateComparisonValue()) return false;
            return true;
        }

        /// <summary>
        /// Determines if this version is greater than the one passed.
        /// </summary>
        /// <param name="VersionToCompare">The version to compare.</param>
        public bool IsGreaterThan(FwVersion VersionToCompare)
        {
            if (VersionToCompare is null) return false;
            if (CreateComparisonValue() <= VersionToCompare.CreateComparisonValue()) return false;
            return true;
        }

        /// <summary>
        /// Determines if this version is less than the one passed.
        /// </summary>
        /// <param name="VersionToCompare">The version to compare.</param>
        public bool IsLessThan(FwVersion VersionToCompare)
        {
            if (VersionToCompare is null) return false;
            if (CreateComparisonValue() >= VersionToCompare.CreateComparisonValue()) return false;
            return true;
        }

        /// <summary>
        /// Determines if this version is less than or equal to the one passed.
        /// </summary>
        /// <param name="VersionToCompare">The version to compare.</param>
        public bool IsEqualToOrLessThan(FwVersion VersionToCompare)
        {
            if (VersionToCompare is null) return false;
            if (CreateComparisonValue() > VersionToCompare.CreateComparisonValue()) return false;
            return true;
        }

        /// <summary>
        /// Changes out the version number using the same rules as the constructor.
        /// </summary>
        /// <param name="Fw">The string to attempt to pull the version string from.</param>
        public void Change(string Fw)
        {
            Process(Fw);
        }

        /// <summary>
        /// Changes the version by replacing it with the version passed.
        /// </summary>
        /// <param name="Fw">The version to use to change this version.</param>
        public void Change(FwVersion Fw)
        {
            // The validity flag is copied even when the source is invalid, but the numbers are
            // kept then, so an invalid source leaves the old numbers behind.
            _IsValid = Fw._IsValid;
            if (_IsValid)
            {
                _Major = Fw._Major;
                _Minor = Fw._Minor;
                _Revision = Fw._Revision;
            }
        }

        private void Process(string Fw)
        {
            bool IsOk = true;
            string[] Split = null;

            if (Fw == null)
            {
                IsOk = false;
            }
            else
            {
                //Ensure we have a string with a value and its of the format: #.##.## or #.##
                Split = Fw.Split('.');
                if (Split.Length < 2 || Split.Length > 3)
                {
                    IsOk = false;
                }
                else
                {
                    //Number #1
                    if (!byte.TryParse(Split[0], out byte Tmp))
                    {
                        IsOk = false;
                    }

                    //Number #2
                    if (!byte.TryParse(Split[1], out Tmp))
                    {
                        IsOk = false;
                    }

                    //Number #3
                    if (Split.Length == 3)
                    {
                        if (!byte.TryParse(Split[2], out Tmp))
                        {
                            IsOk = false;
                        }
                    }
                }
            }

            // The fields change only on success, so a failed parse keeps the previous numbers and
            // only clears IsValid.
            if (IsOk == true)
            {
                _Major = Convert.ToByte(Split[0], CultureInfo.InvariantCulture);
                _Minor = Convert.ToByte(Split[1], CultureInfo.InvariantCulture);
                if (Split.Length == 3) _Revision = Convert.ToByte(Split[2], CultureInfo.InvariantCulture);
                else _Revision = null;
            }

            _IsValid = IsOk;
        }

        private int CreateComparisonValue()
        {
            // Packs the version as major*65536 + minor*256 + revision, for example 1.02.03 gives
            // 65536 + 512 + 3 = 66051. Each part fits in a byte, so the order follows major, then
            // minor, then revision.
            int CompareVal = (_Major << 16) + (_Minor << 8);
            if (_Revision != null)
            {
                CompareVal = CompareVal + _Revision.Value;
            }
            return CompareVal;
        }

        /// <summary>
        /// Determines if the <see cref="FwVersion"/> object is equal to the current instance.
        /// </summary>
        /// <param name="other">The <see cref="FwVersion"/> to compare.</param>
        public bool Equals(FwVersion other)
        {
            if (other == null)
            {
                return false;
            }

            return IsEqual(other);
        }

        /// <summary>
        /// Compares the version with the object passed in.
        /// </summary>
        /// <param name="Obj">The version to sompare.</param>
        public int CompareTo(FwVersion Obj)
        {
            // A null argument sorts before any instance, in line with the usual CompareTo rule.
            if (Obj is null)
            {
                return 1;
            }

            // Equality is tested first and ignores a missing revision, so 1.02.05 against 1.02
            // returns 0 in both directions.
            if (IsEqual(Obj))
            {
                return 0;
            }

            if (IsGreaterThan(Obj))
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Determines if the Left and Right instances are equal.
        /// </summary>
        /// <param name="f1">The Left instance.</param>
        /// <param name="f2">The Right instance.</param>
        public static bool operator ==(FwVersion f1, FwVersion f2)
        {
            // Two null operands are equal by reference, and a null left operand with a non-null
            // right one is unequal.
            if (ReferenceEquals(f1, f2)) return true;
            if (f1 is null) return false;
            return f1.IsEqual(f2);
        }

        /// <summary>
        /// Determines if the Left and Right instances are not equal.
        /// </summary>
        /// <param name="f1">The Left instance.</param>
        /// <param name="f2">The Right instance.</param>
        public static bool operator !=(FwVersion f1, FwVersion f2)
        {
            if (ReferenceEquals(f1, f2)) return false;
            if (f1 is null) return true;
            return f1.IsNotEqual(f2);
        }

        /// <summary>
        /// Determines if the Left instance is greater than the Right.
        /// </summary>
        /// <param name="f1">The Left instance.</param>
        /// <param name="f2">The Right instance.</param>
        public static bool operator >(FwVersion f1, FwVersion f2)
        {
            if (ReferenceEquals(f1, f2)) return false;
            // A null operand on either side makes every ordering operator false, with ==, <= and
            // >= on two nulls being the only cases that return true.
            if (f1 is null) return false;
            return f1.IsGreaterThan(f2);
        }

        /// <summary>
        /// Determines if the Left instance is less than the Right.
        /// </summary>
        /// <param name="f1">The Left instance.</param>
        /// <param name="f2">The Right instance.</param>
        public static bool operator <(FwVersion f1, FwVersion f2)
        {
            if (ReferenceEquals(f1, f2)) return false;
            if (f1 is null) return false;
            return f1.IsLessThan(f2);
        }

        /// <summary>
        /// Determines if the Left instance is greater than or equal to the Right.
        /// </summary>
        /// <param name="f1">The Left instance.</param>
        /// <param name="f2">The Right instance.</param>
        public static bool operator >=(FwVersion f1, FwVersion f2)
        {
            if (ReferenceEquals(f1, f2)) return true;
            if (f1 is null) return false;
            return f1.IsEqualToOrGreaterThan(f2);
        }

        /// <summary>
        /// Determines if the Left instance is less than or equal to the Right.
        /// </summary>
        /// <param name="f1">The Left instance.</param>
        /// <param name="f2">The Right instance.</param>
        public static bool operator <=(FwVersion f1, FwVersion f2)
        {
            if (ReferenceEquals(f1, f2)) return true;
            if (f1 is null) return false;
            return f1.IsEqualToOrLessThan(f2);
        }
    }
}
