/*
 * Evaluates text conditions against controls found through an IFindControl host. A condition has
 * the form [left][operator][right]. The left side names a control with an optional property, or a
 * #F function, and is read as a Val from the live control. The right side is parsed from the text
 * into a literal Val, and the operator compares the two. Element combines the Condition attributes
 * of several XML elements with AND or OR logic. Each parsing step makes the condition false when
 * it cannot read its piece.
 */
using System.Globalization;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
// ReSharper disable ArrangeObjectCreationWhenTypeEvident

namespace EvlaLinConfigurator.UiCore
{
    public static class Eval
    {
        /// <summary>
        /// An absent or empty condition counts as true. Example: "[Pump.Visibility][=][Hidden]"
        /// splits on "][" into "[Pump.Visibility", "=" and "Hidden]", and the two Substring calls
        /// below cut off the outer brackets.
        /// </summary>
        public static bool Attribute(IFindControl host, string condition)
        {
            if (condition == null || string.IsNullOrEmpty(condition))
                return true;

            if (!condition.StartsWith("["))
                return false;

            var pieces = condition.Split(new[] { "][" }, StringSplitOptions.None);
            // Any other piece count rejects the condition, for example when the right side itself
            // contains "][".
            if (pieces.Length != 3)
                return false;

            var left = GetLeftHandSide(pieces[0].Substring(1), host);
            if (left == null)
                return false;

            var op = ParseOperator(pieces[1]);
            if (op == Operator.None)
                return false;

            // The last character is dropped without checking that it is a closing bracket.
            var right = ParseAttribute(pieces[2].Substring(0, pieces[2].Length - 1));
            if (right == null)
                return false;

            return PerformComparison(left, op, right);
        }

        /// <summary>
        /// An evalType of null or "AND" requires every condition to hold and stops at the first
        /// false one. Any other value, such as "OR", needs only one and stops at the first true
        /// one. An empty array yields false.
        /// </summary>
        public static bool Element(IFindControl host, XElement[] conditionsXml, string evalType)
        {
            if (conditionsXml == null || conditionsXml.Length == 0)
                return false;

            var result = true;
            if (evalType != null && evalType != "AND")
                result = false;

            for (var i = 0; i < conditionsXml.Length; i++)
            {
                if ((evalType == null) || (evalType == "AND"))
                {
                    result &= Attribute(host, conditionsXml[i].GetAttribute("Condition"));
                    if (!result)
                        return result;
                }
                else
                {
                    result |= Attribute(host, conditionsXml[i].GetAttribute("Condition"));
                    if (result)
                        return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Left sides starting with "#F" are functions. Anything else is a control name, optionally
        /// followed by a dot and a property name.
        /// </summary>
        private static Val GetLeftHandSide(string lhsString, IFindControl host)
        {
            return lhsString.StartsWith("#F", StringComparison.InvariantCulture) ? GetLhsFunctionVal(lhsString, host) : GetControlAndPropertyVal(lhsString, host);
        }



        private static Val GetControlAndPropertyVal(string lhsString, IFindControl host)
        {
            // Only an exact "Control.Property" pair uses the named property. "Control" alone, or a
            // name with more dots, falls back to the setting's default property. A null result
            // means the control is missing, has no usable property or does not implement IGetVal.
            var splitAttribute = lhsString.Split('.');
            var controlName = splitAttribute[0];
            string propertyStr = null;
            if (splitAttribute.Length == 2)
                propertyStr = splitAttribute[1];

            // find control
            var setting = host.FindControl(controlName);
            if (setting == null)
                return null;

            var property = GetPropertyFromString(propertyStr, setting);
            if (property == PropertyId.None)
                return null;

            var getSetting = setting as IGetVal;
            if (getSetting == null)
                return null;

            return getSetting.GetVal(property);
        }


        /// <summary>
        /// The expected form is "#F:Function:Argument". DoesSetExist yields true when the host
        /// finds a control named by the argument; an unknown function yields null, so the condition
        /// fails.
        /// </summary>
        private static Val GetLhsFunctionVal(string lhsString, IFindControl host)
        {
            Val val = null;
            if (lhsString.StartsWith("#F:", StringComparison.InvariantCulture))
            {
                var pieces = lhsString.Split(':');
                if(pieces.Length >= 2)
                {
                    var function = pieces[1];
                    var nonFunctionString = pieces.Skip(2).ToArray();
                    
                    switch (function)
                    {
                        case "DoesSetExist":
                            if (host.FindControl(nonFunctionString[0]) != null)
                            {
                                val = new BoolVal(true);
                            }
                            else
                            {
                                val = new BoolVal(false);
                            }
                            break;
                    }

                }
            }
            return val;
        }

        /// <summary>
        /// EqualToAny and NotEqualToAny need a left value that implements IValListSearch; any other
        /// left value makes them false.
        /// </summary>
        private static bool PerformComparison(Val leftValue, Operator op, Val rightValue)
        {
            switch (op)
            {
                case Operator.Equal:
                    return leftValue == rightValue;
                case Operator.NotEqual:
                    return leftValue != rightValue;
                case Operator.EqualToAny:
                    return leftValue is IValListSearch leftList && leftList.EqualToAny(rightValue);
                case Operator.NotEqualToAny:
                    return leftValue is IValListSearch leftListNot && leftListNot.NotEqualToAny(rightValue);
                default:
                    return false;
            }
        }

        /// <summary>
        /// An unknown or missing property name is not an error; it resolves to the default property
        /// for the setting's type.
        /// </summary>
        private static PropertyId GetPropertyFromString(string PropertyStr, object Setting)
        {
            switch (PropertyStr)
            {
                case "Visibility":
                    return PropertyId.Standard_Visibility;
                case "Value":
                    return PropertyId.Standard_Value;
                case "IsDefaulted":
                    return PropertyId.Standard_IsDefaulted;
                case "ActivePermissionCodes":
                    return PropertyId.Standard_ActivePermissionCodes;
                case "ThemeId":
                    return PropertyId.Standard_ThemeId;
                default:
                    return GetDefaultProperty(Setting);
            }
        }

        /// <summary>
        /// Lists and booleans default to Value, senders to Sender_YUnitType and group items to
        /// Visibility. Anything else yields None, which makes the left side null.
        /// </summary>
        private static PropertyId GetDefaultProperty(object Setting)
        {
            if (Setting is SettingList || Setting is SettingBool)
                return PropertyId.Standard_Value;

            if (Setting is SettingSender)
                return PropertyId.Sender_YUnitType;

            if (Setting is SettingGroupUiItem)
                return PropertyId.Standard_Visibility;

            return PropertyId.None;
        }

        /// <summary>
        /// Operators must match exactly; "|=" and "|!=" are the list forms of "=" and "!=".
        /// </summary>
        private static Operator ParseOperator(string OperatorStr)
        {
            switch (OperatorStr)
            {
                case "=":
                    return Operator.Equal;
                case "!=":
                    return Operator.NotEqual;
                case "|=":
                    return Operator.EqualToAny;
                case "|!=":
                    return Operator.NotEqualToAny;
                default:
                    return Operator.None;
            }
        }

        /// <summary>
        /// Parsing order is a #T tag, then the fixed keywords, then a decimal, then an integer, and
        /// finally a comma-separated key list, so the earliest matching form wins. Empty text
        /// yields null.
        /// </summary>
        private static Val ParseAttribute(string AttrStr)
        {
            if (string.IsNullOrEmpty(AttrStr))
                return null;
            Val val = null;
            // Check custom tags
            if (AttrStr.StartsWith("#T:", StringComparison.InvariantCulture))
            {
                // Example: "#T:PermissionCodes:1,2,3" gives a PermissionCodesVal of 1, 2 and 3. An
                // unknown tag or a different piece count falls through, and the text is then
                // treated like any other value.
                var tagPieces = AttrStr.Split(':');
                if (tagPieces.Length == 3)
                {
                    var tag = tagPieces[1];
                    var str = tagPieces[2];
                    switch (tag)
                    {
                        case "PermissionCodes":
                            val = new PermissionCodesVal(Array.ConvertAll(str.Split(','), s => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture)));
                            break;
                    }
                }
            }
            
            if (val == null)
            {
                switch (AttrStr)
                {
                    case "True":
                        val = new BoolVal(true);
                        break;
                    case "False":
                        val = new BoolVal(false);
                        break;
                    case "Visible":
                        val = new VisibilityVal(Visibility.Visible);
                        break;
                    case "Hidden":
                        val = new VisibilityVal(Visibility.Hidden);
                        break;
                    // Show and Hide produce the same BoolVals as True and False.
                    case "Show":
                        val = new BoolVal(true);
                        break;
                    case "Hide":
                        val = new BoolVal(false);
                        break;
                    case "Temperature":
                        val = new UnitTypeVal(UnitType.Temperature);
                        break;
                    case "Pressure":
                        val = new UnitTypeVal(UnitType.Pressure);
                        break;
                    case "Level":
                        val = new UnitTypeVal(UnitType.Level);
                        break;
                    case "Voltage":
                        val = new UnitTypeVal(UnitType.Voltage);
                        break;
                    case "Current":
                        val = new UnitTypeVal(UnitType.Current);
                        break;
                    case "Length":
                        val = new UnitTypeVal(UnitType.Length);
                        break;
                    case "Speed":
                        val = new UnitTypeVal(UnitType.Speed);
                        break;
                }
            }

            double aDouble;
            // The "." check keeps whole numbers as IntVal; "2.5" becomes DoubleVal, while "2"
            // becomes IntVal. The parse uses the invariant culture, as the XML is written.
            if (val == null && AttrStr.Contains(".") && double.TryParse(AttrStr, NumberStyles.Float, CultureInfo.InvariantCulture, out aDouble))
                val = new DoubleVal(aDouble);

            int aInt;
            if (val == null && int.TryParse(AttrStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out aInt))
                val = new IntVal(aInt);

            // Example: "A,B" becomes a KeyVal holding "A" and "B", and "Other" becomes a KeyVal
            // with one entry.
            if (val == null)
                // we don't need the original string
                val = new KeyVal(new List<string>(AttrStr.Split(',')));

            return val;
        }
    }
}
