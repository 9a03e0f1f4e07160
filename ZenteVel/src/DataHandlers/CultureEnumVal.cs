/*
 * Holds one value of a named enumeration as text, together with the enumeration's type name and
 * its full member list, tagged as ValType.CultureEnum.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public class CultureEnumVal : Val
    {
        private readonly string _Value;
        private readonly string _EnumType;
        private readonly List<string> _EnumMembers;

        /// <summary>
        /// All three arguments are stored as given. The members list is not copied, so later
        /// changes the caller makes to it show through AllMembers.
        /// </summary>
        public CultureEnumVal(string value, string enumType, List<string> members) : base()
        {
            _Value = value;
            _EnumType = enumType;
            _EnumMembers = members;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.CultureEnum;
            }
        }

        public override object ValueObj
        {
            get
            {
                // The boxed value is the selected member's text, not the member list or the type
                // name.
                return _Value;
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }
        }

        public string EnumType
        {
            get
            {
                return _EnumType;
            }
        }

        public List<string> AllMembers
        {
            get
            {
                return _EnumMembers;
            }
        }

        #endregion Public Properties
    }
}
