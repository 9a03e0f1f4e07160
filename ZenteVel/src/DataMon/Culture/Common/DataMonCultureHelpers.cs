/*
 * Turns decoded data-monitor values into short display strings. EngOilFuel reads two parameters
 * from a frame and passes a numeric reading to QuantityToDisableOrValue, while the other methods
 * each map one already decoded value on their own. No method keeps state, so they can be called in
 * any order. Four dashes mark a missing value or a disabled reading, and three dashes mark an enum
 * member that no case lists.
 */
using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon.Culture.Common
{
    public static class DataMonCultureHelpers
    {
        /// <summary>
        /// Prefers the sender reading. If that key is absent, it falls back to the switch key, and
        /// shows "----" when neither exists.
        /// </summary>
        public static string EngOilFuel(IDataMonGrp frame, string keySensor, string keySwitch)
        {
            // The fallback runs whenever this lookup is not a QuantityVal, so a value of another
            // type is handled the same as an absent key.
            var valSensor = frame.GetDataParameter(keySensor);
            if (valSensor is QuantityVal quantityVal)
            {
                // 6553.5 is the sender value decoded from bytes 0xFF 0xFF, and it is shown as
                // disabled.
                return QuantityToDisableOrValue(quantityVal, 6553.5);
            }

            string strOil;
            // A missing switch gives "----", but a non-null value is cast straight to
            // CultureEnumVal, so a value of any other type throws InvalidCastException instead of
            // reaching the default case.
            var valSwitch = frame.GetDataParameter(keySwitch);
            if (valSwitch == null)
                strOil = "----";
            else
                switch (((CultureEnumVal) valSwitch).Value)
                {
                    case "com_ralsanix_EnumType_SensorSwitch_Low":
                        strOil = "switch grounded";
                        break;
                    case "com_ralsanix_EnumType_SensorSwitch_High":
                        strOil = "switch open";
                        break;
                    // Any member other than Low or High lands here, so only a missing key gives
                    // dashes.
                    default:
                        strOil = "switch is in an indeterminate state";
                        break;
                }

            return strOil;
        }

        /// <summary>
        /// Uses exact double equality, so it only matches a value decoded to exactly the disabled
        /// value.
        /// </summary>
        public static string QuantityToDisableOrValue(QuantityVal val, double disabledVal)
        {
            string strTemp;
            // Example: Value 85.2 with Unit "kPa" gives "85.2 kPa". ToString() uses the current
            // culture, so the decimal separator can differ between machines, as in "85,2 kPa".
            if (val.Value == disabledVal)
                strTemp = "----";
            else
                strTemp = val.Value.ToString() + " " + val.Unit;
            return strTemp;
        }

        public static string DtcToString(J1939DtcVal dtc)
        {
            // The parameter is already typed J1939DtcVal, so this test fails only for null. A null
            // then returns "----" before the field reads below can throw.
            if (!(dtc is J1939DtcVal))
                return "----"; 
            // When SPN, FMI and OC are all at their maximum field values, the code is shown as
            // "----".
            if (dtc.Spn == 0x7FFFF && dtc.Fmi == 0x1F && dtc.Oc == 0x7F)
                return "----";
            // Example: Spn 100, Fmi 1 and Oc 3 give "SPN: 100, FMI: 1, OC: 3". The case caught
            // above needs all three fields at 524287, 31 and 127, so a code that matches only one
            // or two of them is still printed.
            return "SPN: " + dtc.Spn + ", " + "FMI: " + dtc.Fmi + ", " + "OC: " + dtc.Oc;
        }

        public static string OffSolidBlinkIconEnumToString(CultureEnumVal iconStatus)
        {
            // As in DtcToString, this type test rejects only null.
            if (!(iconStatus is CultureEnumVal))
                return "----";
            string str;

            // String cases compare ordinally and are case-sensitive, so a member name must match
            // exactly to be mapped.
            switch (iconStatus.Value)
            {
                case "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Unknown":
                    str = "error";
                    break;
                case "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Off":
                    str = "lamp off";
                    break;
                case "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Solid":
                    str = "lamp on solid";
                    break;
                case "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Blink":
                    str = "lamp on blinking";
                    break;
                // Three dashes mark a present but unlisted member, which keeps it apart from the
                // four dashes returned for null. The Unknown member reads "error" instead.
                default:
                    str = "---";
                    break;
            }

            return str;
        }

        /// <summary>
        /// The mode flag only matters while the input is active. An inactive input reads "off"
        /// whatever its mode.
        /// </summary>
        public static string SwitchedInputString(bool active, bool mode)
        {
            string str;
            // (false, any) gives "off", (true, true) gives "battery" and (true, false) gives
            // "grounded".
            if (active == false)
                str = "off";
            else
                str = mode ? "battery" : "grounded";
            return str;
        }

        public static string CurrentStateEnumToString(CultureEnumVal currentState)
        {
            if (!(currentState is CultureEnumVal))
                return "----";
            string str;

            // Follows the same pattern as OffSolidBlinkIconEnumToString: null gives "----",
            // Unknown gives "error", listed states map to their labels and anything else gives
            // "---".
            switch (currentState.Value)
            {
                case "com_ralsanix_EnumMember_CurrentState_Unknown":
                    str = "error";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Idle":
                    str = "Idle";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Failure":
                    str = "Failure";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Off":
                    str = "OFF";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Auto":
                    str = "Auto";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Cooldown":
                    str = "Cooldown";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Shutdown":
                    str = "Shutdown";
                    break;
                case "com_ralsanix_EnumMember_CurrentState_Running":
                    str = "Running";
                    break;
                default:
                    str = "---";
                    break;
            }

            return str;
        }

        public static string DpfModeEnumToString(CultureEnumVal enumVal)
        {
            if (!(enumVal is CultureEnumVal))
                return "----";
            string str;

            // Only three modes are listed besides Unknown, so any other DpfMode member falls to
            // the "---" default.
            switch (enumVal.Value)
            {
                case "com_ralsanix_EnumMember_DpfMode_Unknown":
                    str = "error";
                    break;
                case "com_ralsanix_EnumMember_DpfMode_RegenInhibit":
                    str = "Regeneration Inhibited";
                    break;
                case "com_ralsanix_EnumMember_DpfMode_AutoRegen":
                    str = "Auto Regeneration";
                    break;
                case "com_ralsanix_EnumMember_DpfMode_ForceRegen":
                    str = "Force Regeneration";
                    break;
                default:
                    str = "---";
                    break;
            }

            return str;
        }

        public static string AcGroupConfigEnumToString(CultureEnumVal acGroupConfig)
        {
            if (!(acGroupConfig is CultureEnumVal))
                return "----";
            string str;

            // Only the Unknown member reads "error", and an unlisted member gets "---". Disable
            // maps to the word "disabled" and not to a dash placeholder.
            switch (acGroupConfig.Value)
            {
                case "com_ralsanix_EnumMember_AcConfig_Unknown":
                    str = "error";
                    break;
                case "com_ralsanix_EnumMember_AcConfig_Disable":
                    str = "disabled";
                    break;
                case "com_ralsanix_EnumMember_AcConfig_2wireSingle":
                    str = "Two Wire Single";
                    break;
                case "com_ralsanix_EnumMember_AcConfig_3wireSingle":
                    str = "Three Wire Single";
                    break;
                case "com_ralsanix_EnumMember_AcConfig_3wire3phase":
                    str = "Three Wire Three Phase";
                    break;
                case "com_ralsanix_EnumMember_AcConfig_4wire3phase":
                    str = "Four Wire Three Phase";
                    break;
                case "com_ralsanix_EnumMember_AcConfig_4wireDelta":
                    str = "Four Wire Delta";
                    break;
                default:
                    str = "---";
                    break;
            }

            return str;
        }
    }
}
