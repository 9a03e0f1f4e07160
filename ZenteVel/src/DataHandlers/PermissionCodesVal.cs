/*
 * Holds a fixed set of integer permission codes as a ValType.PermissionCodes value. Equals checks
 * containment through ListSearch.ContainsAll. EqualToAny and NotEqualToAny check overlap through
 * ListSearch.ContainsAny, in the same way KeyVal does for strings.
 */
using ZenteVel.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZenteVel.DataHandlers
{
    public class PermissionCodesVal : Val, IValListSearch
    {
        private readonly ReadOnlyCollection<int> _Value;
        private readonly bool _IsValid = true;

        public PermissionCodesVal(ICollection<int> PermissionCodes) : base()
        {
            // ToList copies the codes before they are wrapped read-only, so later changes to the
            // caller's collection do not reach this value.
            _Value = new ReadOnlyCollection<int>(PermissionCodes.ToList());
        }

        public override ValType ValueType
        {
            get
            {
                return ValType.PermissionCodes;
            }
        }

        public override object ValueObj
        {
            get
            {
                return _Value;
            }
        }

        public ReadOnlyCollection<int> Value
        {
            get
            {
                return _Value;
            }
        }

        public override bool IsValid
        {
            get
            {
                return _IsValid;
            }
        }
        public override bool Equals(object obj)
        {
            // Anything that is not a PermissionCodesVal, including null, is passed to Val's own
            // Equals.
            if (!(obj is PermissionCodesVal))
                return base.Equals(obj);
            return Equals(obj as PermissionCodesVal);
        }

        public override int GetHashCode()
        {
            var hashCode = base.GetHashCode();
            // Equals is a containment test through ListSearch, so the codes are left out and
            // objects that compare equal always hash alike.
            return hashCode * 152113 + ValueType.GetHashCode();
        }

        public bool Equals(PermissionCodesVal other)
        {
            if (other is null)
            {
                return false;
            }

            return Utility.ListSearch.ContainsAll(this.Value, other.Value);
        }

        public bool EqualToAny(Val desiredItems)
        {
            // A null argument or one that is not a PermissionCodesVal never matches, which makes
            // NotEqualToAny return true for it.
            if (!(desiredItems is PermissionCodesVal compareList))
            {
                return false;
            }

            return Utility.ListSearch.ContainsAny(Value, compareList.Value);
        }

        public bool NotEqualToAny(Val desiredItems)
        {
            return !(EqualToAny(desiredItems));
        }
    }
}
