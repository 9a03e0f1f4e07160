/*
 * Carries out a named action on a settings item and reports whether it took effect. The action
 * name picks a branch. Most branches cast the item to an action interface such as ISetVal or
 * IActChangeUnitSystem and return false when the item lacks it. The value string is converted per
 * branch into a visibility, read/write type, unit system or value object before it is passed to
 * the item.
 */
using System;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;

namespace ZenteVel.ConfigSettings.Action
{
    internal static class StandardActs
    {
        /// <summary>
        /// A null item returns false before any dispatch. Action names are matched
        /// case-sensitively, and unknown names fall to the default branch.
        /// </summary>
        internal static bool Process(ConfigUiItem Item, String Action, String Operand, String Toeval)
        {
            if (Item == null)
                return false;

            switch (Action)
            {
                #region Standard_ Actions

                // These Actions can be performed on all setting types
                case "DisplayIndex":
                    // DisplayIndex, Value, Visibility and RWType go to the item directly; the unit
                    // and command branches below first test for an interface.
                    return ChangeDisplayIndex(Item, Operand, Toeval);

                case "Value":
                    return ChangeValue(Item, Operand, Toeval);

                case "Visibility":
                    return ChangeVisibility(Item, Operand, Toeval);

                case "RWType":
                    return ChangeRwType(Item, Operand, Toeval);

                case "InternalUnitType":
                    {
                        IActChangeUnitSystem source = Item as IActChangeUnitSystem;
                        // When the item does not implement the interface, source is null and the
                        // action returns false.
                        return source != null && ChangeInternalUnitSystem(source, Operand, Toeval);
                    }
                case "UserUnitType":
                    {
                        IActChangeUnitSystem source = Item as IActChangeUnitSystem;
                        return source != null && ChangeUserUnitSystem(source, Operand, Toeval);
                    }
                // These actions can be done to all item types.
                case "Disable":
                    {
                        ISetVal source = Item as ISetVal;
                        // Disable and Notify send command properties with a null value, so the
                        // item's SetVal alone decides the outcome.
                        return source != null && source.SetVal(PropertyId.Command_Standard_Disable, null);
                    }
                case "Notify":
                    {
                        ISetVal source = Item as ISetVal;
                        return source != null && source.SetVal(PropertyId.Command_Standard_Notify, null);
                    }
                case "ModifyList":
                    {
                        ISetVal source = Item as ISetVal;
                        if(source!=null)
                        {
                            // The raw value text is wrapped in a ModifySetListVal and sent under
                            // the list-modify property.
                            ModifySetListVal val=new ModifySetListVal(Toeval);
                            return source.SetVal(PropertyId.SettingList_ModifyList, val);
                        }
                        return false;
                    }

                #endregion
                default:
                    return false;
            }
        }

        private static bool ChangeDisplayIndex(ConfigUiItem Item, String Operand, String Toeval)
        {
            return Item.ChangeDisplayIndex(Toeval);
        }

        /// <summary>
        /// Wraps the value text in a StringVal and sets it as the standard value. Items without
        /// ISetVal give false.
        /// </summary>
        private static bool ChangeValue(ConfigUiItem item, String operand, String toEval)
        {
            bool returnvalue = false;

            ISetVal source = item as ISetVal;
            if (source != null)
            {
                returnvalue = source.SetVal(PropertyId.Standard_Value, new StringVal(toEval));
            }
            return returnvalue;
        }

        /// <summary>
        /// Only the exact, case-sensitive text "Hidden" hides the item; any other text, such as
        /// "hidden", makes it visible. A null value throws on the Equals call.
        /// </summary>
        private static bool ChangeVisibility(IActChangeVisibility Item, String Operand, String Toeval)
        {
            if ((Toeval.Equals("Hidden", System.StringComparison.Ordinal)))
                return Item.ChangeVisibility(SettingVisibility.Hidden);
            return Item.ChangeVisibility(SettingVisibility.Visible);
        }

        /// <summary>
        /// The text is turned into an RWType by ReadWrite.StringToRwType before the item applies
        /// it.
        /// </summary>
        private static bool ChangeRwType(IActChangeRwType Item, String Operand, String Toeval)
        {
            return Item.ChangeRwType(ReadWrite.StringToRwType(Toeval));
        }

        /// <summary>
        /// Maps "Metric", "US" or "Default" to a UnitSystem, matched case-sensitively. Any other
        /// text, such as "metric", or null throws ArgumentException, and Process does not catch it.
        /// </summary>
        private static Units.UnitSystem StringToUnitSystemConvert(String UnitSysStr)
        {
            // Convert to the correct type
            switch (UnitSysStr)
            {
                case "Metric":
                    return Units.UnitSystem.Metric;

                case "US":
                    return Units.UnitSystem.US;

                case "Default":
                    return Units.UnitSystem.Default;
                default:

                    throw new System.ArgumentException("UnitSysStr is invalid.");
            }
        }

        private static bool ChangeInternalUnitSystem(IActChangeUnitSystem Item, String Operand, String Toeval)
        {
            // The internal unit system is changed with DoConvert false, whereas the user unit
            // system below passes true.
            return Item.ChangeInternalUnitSystem(StringToUnitSystemConvert(Toeval), false);
        }

        private static bool ChangeUserUnitSystem(IActChangeUnitSystem Item, String Operand, String Toeval)
        {
            return Item.ChangeUserUnitSystem(StringToUnitSystemConvert(Toeval), true);
        }

    }
}
