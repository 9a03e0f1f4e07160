/*
 * Renders one data frame as a sectioned plain-text report. The constructor only stores the frame.
 * GetViewAsStringHelper first reads every parameter it needs from the frame. It swaps in a zero,
 * false or placeholder value where a lookup returns null. It then appends labelled lines section
 * by section, with DataMonCultureHelpers formatting the enums, the DTC, the switched inputs and
 * the quantities given an extra numeric argument. GetViewAsString is the guarded entry point: any
 * exception during rendering becomes a null result, so callers must treat null as "no report".
 */
using System;
using System.Globalization;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.DataMon.Culture.Common;

namespace ZenteVel.DataMon
{
    /// <summary>
    /// Holds no state besides the frame, so each render reads the frame afresh.
    /// </summary>
    public class TgDataMonView : IDataMonView
    {
        /// <summary>
        /// The frame every lookup in the helper is made against.
        /// </summary>
        private readonly IDataMonGrp _frame;

        /// <summary>
        /// The frame is not checked here; a null frame only shows up when rendering dereferences
        /// it, where GetViewAsString turns the exception into null.
        /// </summary>
        public TgDataMonView(IDataMonGrp frame)
        {
            _frame = frame;
        }

        /// <summary>
        /// Public and unguarded: calling this directly lets any cast or null failure propagate,
        /// whereas GetViewAsString swallows it.
        /// </summary>
        public string GetViewAsStringHelper()
        {
            // The timestamp is the only value read through GetVal with a PropertyId; all others
            // use string keys with GetDataParameter. It has no fallback, so a bad or missing
            // timestamp fails the whole render.
            DateTimeVal frameTimestamp = (DateTimeVal)_frame.GetVal(PropertyId.Time_DateTime);
            // No fallback: the value goes as-is, possibly null, to CurrentStateEnumToString.
            CultureEnumVal currentState = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_currentState");

            // Unit values get no fallback here; the output lines test them for null and print
            // "----" instead.
            UnitVal tempUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_temperatureUnit");
            UnitVal pressureUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_pressureUnit");
            UnitVal fluidFlowRateUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_fluidFlowRateUnit");

            // Pattern used for most parameters below: a direct cast of null yields null without
            // throwing, so ?? supplies a default. A stored value of another type throws
            // InvalidCastException instead. For example, a missing engine-hours value prints as "0
            // hr".
            QuantityVal engineHours = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineHours") ??
                                      new QuantityVal(0, "hr");
            QuantityVal batteryVoltage = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_batteryVoltage") ??
                                         new QuantityVal(0, "V");
            QuantityVal timeUntilNextService =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_maintenanceTime") ??
                new QuantityVal(0, "hr");

            QuantityVal currentRunTime = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_currentRunTime") ??
                                         new QuantityVal(0, "hr");
            QuantityVal engineSpeed =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineSpeed") ?? new QuantityVal(0, "RPM");
            QuantityVal setSpeed = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_setSpeed") ??
                                   new QuantityVal(0, "RPM");

            // No fallback; passed possibly null to AcGroupConfigEnumToString.
            CultureEnumVal acGroupConfig = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_acVoltConfig");
            QuantityVal acVoltagePhaseA =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phAVoltage") ?? new QuantityVal(0, "V");
            QuantityVal acVoltagePhaseB =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phBVoltage") ?? new QuantityVal(0, "V");
            QuantityVal acVoltagePhaseC =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phCVoltage") ?? new QuantityVal(0, "V");
            QuantityVal acCurrentPhaseA =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phACurrent") ?? new QuantityVal(0, "A");
            QuantityVal acCurrentPhaseB =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phBCurrent") ?? new QuantityVal(0, "A");
            QuantityVal acCurrentPhaseC =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phCCurrent") ?? new QuantityVal(0, "A");
            QuantityVal acFrequency =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acFreq") ?? new QuantityVal(0, "Hz");
            // The fallback unit is a single space, so a missing power factor prints "0.000"
            // followed by two spaces.
            QuantityVal acPowerFactor =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acPwrFactor") ?? new QuantityVal(0, " ");
            QuantityVal acRealPower =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acRealPwr") ?? new QuantityVal(0, "kW");
            QuantityVal acApparentPower =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acApparentPwr") ?? new QuantityVal(0, "kW");
            QuantityVal acReactivePower =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acReactivePwr") ?? new QuantityVal(0, "kW");
            // Boolean defaults of false print "disabled" for the two AC flags and "A-B" for the
            // line selection.
            BoolVal acCurrentEnabled =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acCurrentEn") ?? new BoolVal(false);
            BoolVal acPowerEnabled =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acPwrDisEn") ?? new BoolVal(false);
            BoolVal acSingle3WireLine =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acSingle3WireLine") ?? new BoolVal(false);

            QuantityVal sootPercent =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_sootPercent") ?? new QuantityVal(0, "kW");
            QuantityVal ashPercent =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_ashPercent") ?? new QuantityVal(0, "kW");
            QuantityVal timeSinceLastRegen =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_timeSinceLastRegen") ?? new QuantityVal(0, "kW");
            QuantityVal exhaustGasTemperature =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_exhaustGasTemp") ?? new QuantityVal(0, "kW");
            QuantityVal defLevel =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_defLevel") ?? new QuantityVal(0, "kW");
            QuantityVal defTemp =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_defTemp") ?? new QuantityVal(0, "kW");
            // These three enum values have no fallback and reach their helpers possibly null.
            CultureEnumVal dpfMode = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_dpfMode");
            CultureEnumVal regenIcon = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_regenIcon");
            CultureEnumVal defIcon = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_defIcon");
            // Missing icon flags default to false and print "off".
            BoolVal hestLampIcon =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_hestLampIcon") ?? new BoolVal(false);
            BoolVal inhibitLampIcon =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_inhibitLampIcon") ?? new BoolVal(false);
            BoolVal checkEngineIcon =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_checkEngineIcon") ?? new BoolVal(false);
            BoolVal yanmarNcdErrorIcon =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_yanmarNcdErrorIcon") ?? new BoolVal(false);
            BoolVal stopIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_stopIcon") ?? new BoolVal(false);
            BoolVal downKwIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_downKwIcon") ?? new BoolVal(false);

            QuantityVal engineTorquePercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineTorquePercent") ??
                                              new QuantityVal(0, "kW");

            QuantityVal dpfGasTemp =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_DpfGasTemp") ?? new QuantityVal(0, "kW");
            QuantityVal engineLoadPercent =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineLoadPercent") ?? new QuantityVal(0, "kW");
            QuantityVal ambientTemp =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_ambientTemp") ?? new QuantityVal(0, "kW");
            QuantityVal fuelEconomyRate =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_fuelEconomyRate") ?? new QuantityVal(0, "kW");
            QuantityVal oilTemp =
                (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_oilTemp") ?? new QuantityVal(0, "kW");
            // Only the first active DTC slot is read, with no fallback; DtcToString receives it
            // possibly null.
            J1939DtcVal dtc1 = (J1939DtcVal)_frame.GetDataParameter("com_ralsanix_data_activeDtc1");

            // Each switched input is read together with its mode flag; both default to false and
            // are passed as a pair to SwitchedInputString.
            BoolVal switchIn1 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn1") ?? new BoolVal(false);
            BoolVal switchIn1Mode =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn1Mode") ?? new BoolVal(false);
            BoolVal switchIn2 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn2") ?? new BoolVal(false);
            BoolVal switchIn2Mode =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn2Mode") ?? new BoolVal(false);
            BoolVal switchIn3 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn3") ?? new BoolVal(false);
            BoolVal switchIn3Mode =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn3Mode") ?? new BoolVal(false);
            BoolVal switchIn4 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn4") ?? new BoolVal(false);
            BoolVal switchIn4Mode =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn4Mode") ?? new BoolVal(false);
            BoolVal switchIn5 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn5") ?? new BoolVal(false);
            BoolVal switchIn5Mode =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn5Mode") ?? new BoolVal(false);
            BoolVal switchOut1 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut1") ?? new BoolVal(false);
            BoolVal switchOut2 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut2") ?? new BoolVal(false);
            BoolVal switchOut3 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut3") ?? new BoolVal(false);
            BoolVal switchOut4 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut4") ?? new BoolVal(false);
            BoolVal switchOut5 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut5") ?? new BoolVal(false);
            BoolVal switchOut6 =
                (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut6") ?? new BoolVal(false);

            // A missing aux sensor defaults to 0, which prints "0" rather than the "---" shown for
            // 65535.
            DoubleVal aux1 =
                (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor1") ?? new DoubleVal(0);
            DoubleVal aux2 =
                (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor2") ?? new DoubleVal(0);
            DoubleVal aux3 =
                (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor3") ?? new DoubleVal(0);
            DoubleVal aux4 =
                (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor4") ?? new DoubleVal(0);

            // Missing messages default to "----", which is printed verbatim in the Messages
            // section.
            CultureStringVal runStatusMsg =
                (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_RunStatusMsg") ?? new CultureStringVal("----");
            CultureStringVal eventMsg =
                (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_eveWarnFailMsg") ?? new CultureStringVal("----");
            CultureStringVal secondFailureMsg =
                (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_fail2Msg") ?? new CultureStringVal("----");

            // The stored time is treated as UTC and converted to the machine's local zone. It is
            // then formatted with the "F" pattern (long date plus long time) in US English
            // whatever the current culture. Numbers further down use default ToString and so
            // follow the current culture.
            string output = TimeZoneInfo.ConvertTimeFromUtc
                (frameTimestamp.Value, TimeZoneInfo.Local).ToString("F", CultureInfo.GetCultureInfo("en-US")) +
                                      "\n";
            output += "\n";
            output += "General\n";
            // Labels are padded with spaces so values line up within a section; pad widths differ
            // between sections, so new rows should match the padding of their section.
            output += "   Current State:             " + 
                DataMonCultureHelpers.CurrentStateEnumToString(currentState) + "\n";
            // Value and unit are joined with one space, e.g. 1234.5 and "hr" give "1234.5 hr".
            output += "   Engine Hours:              " + engineHours.Value + " " +
                      engineHours.Unit + "\n";
            output += "   Battery Voltage:           " + batteryVoltage.Value + " " 
                                                       + batteryVoltage.Unit + "\n";
            // A null unit prints "----" instead of its value.
            output += "   Temperature Units:         " + (tempUnit != null ? tempUnit.Value : "----") + "\n";
            output += "   Pressure Units:            " + (pressureUnit != null ? pressureUnit.Value : "----") + "\n";
            output += "   Flow Rate Units:           " + (fluidFlowRateUnit != null ? fluidFlowRateUnit.Value : "----") + "\n";
            // QuantityToDisableOrValue gets the quantity plus a per-field number, and the printed
            // text comes entirely from that helper. The number differs by field: -30333.0 here,
            // 65535.0 for set speed, 6553.5 for most AC and aftertreatment rows, and 65410 and
            // 65535 for torque and load.
            output += "   Time Until Next Service    " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(timeUntilNextService, -30333.0) + "\n";
            output += "\n";
            output += "Run Parameters\n";
            output += "   Current Run Time:      " + currentRunTime.Value + " " +
                      currentRunTime.Unit + "\n";
            output += "   Engine Speed:          " + engineSpeed.Value + " " +
                      engineSpeed.Unit + "\n";
            // EngOilFuel is handed the frame and two keys and does its own lookups, so these three
            // rows use no locals read above.
            output += "   Engine Temperature:    " +
                DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_engTemp","com_ralsanix_data_engTempSw") + "\n" ;
            output += "   Oil Pressure:          " +
                     DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_oilPress","com_ralsanix_data_oilPressSw") + "\n" ;

            output += "   Fuel Level:            " +
                       DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_fuelLvl","com_ralsanix_data_fuelLvlSw") + "\n" ;
            // Set speed uses a different second argument from every other row in this section.
            output += "   Set Speed:             " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(setSpeed, 65535.0) + "\n";
            output += "\n";
            output += "AC Parameters\n";
            // The AC section opens with the wiring configuration, formatted by its own enum
            // helper.
            output += "   AC Group Config:                 " + 
                      DataMonCultureHelpers.AcGroupConfigEnumToString(acGroupConfig) + "\n";
            output += "   AC Voltage - Phase A:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acVoltagePhaseA, 6553.5) + "\n";
            output += "   AC Voltage - Phase B:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acVoltagePhaseB, 6553.5) + "\n";
            output += "   AC Voltage - Phase C:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acVoltagePhaseC, 6553.5) + "\n";
            output += "   AC Current - Phase A:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acCurrentPhaseA, 6553.5) + "\n";
            output += "   AC Current - Phase B:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acCurrentPhaseB, 6553.5) + "\n";
            output += "   AC Current - Phase C:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acCurrentPhaseC, 6553.5) + "\n";
            // Frequency is printed raw with its unit, without going through
            // QuantityToDisableOrValue.
            output += "   AC Frequency:                    " + acFrequency.Value + " " + acFrequency.Unit + "\n";
            // "N3" fixes three decimals with culture group separators, e.g. 0.8567 prints as
            // "0.857".
            output += "   AC Power Factor:                 " + acPowerFactor.Value.ToString("N3") + " " + 
                                                                acPowerFactor.Unit + "\n";
            output += "   AC Real Power:                   " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acRealPower, 6553.5) + "\n";
            output += "   AC Apparent Power:               " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acApparentPower, 6553.5) + "\n";
            output += "   AC Reactive Power:               " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(acReactivePower, 6553.5) + "\n";
            // The flags map to fixed words: true prints "enabled", and false or missing prints
            // "disabled".
            output += "   AC Current:                      " + (acCurrentEnabled.Value ? "enabled" : "disabled") + "\n";
            output += "   AC Power Display:                " + (acPowerEnabled.Value ? "enabled" : "disabled") + "\n";
            // True selects "A-C"; false or a missing flag selects "A-B".
            output += "   Single-Phase Three-Wire Line:    " + (acSingle3WireLine.Value ? "A-C" : "A-B") + "\n";
            output += "\n";
            output += "Aftertreatment Parameters\n";
            output += "   Soot Percent:               " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(sootPercent, 6553.5) + "\n";
            output += "   Ash Percent:                " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(ashPercent, 6553.5) + "\n";
            // Time since last regen is printed raw, unlike its neighbours in this section.
            output += "   Time Since Last Regen:      " + 
                      timeSinceLastRegen.Value + " " + timeSinceLastRegen.Unit + "\n";
            output += "   Exhaust Gas Temperature:    " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(exhaustGasTemperature, 6553.5) + "\n";
            output += "   DEF Level:                  " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(defLevel, 6553.5) + "\n";
            output += "   DEF Temperature:            " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(defTemp, 6553.5) + "\n";
            // DPF mode uses its own enum helper, while the regen and DEF icons below share
            // OffSolidBlinkIconEnumToString.
            output += "   DPF Mode:                   " + 
                      DataMonCultureHelpers.DpfModeEnumToString(dpfMode) + "\n";
            output += "   DPF Gas Temperature:        " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(dpfGasTemp, 6553.5) + "\n";
            output += "   Regen Icon:                 " + 
                      DataMonCultureHelpers.OffSolidBlinkIconEnumToString(regenIcon) + "\n";
            output += "   DEF Icon:                   " + 
                      DataMonCultureHelpers.OffSolidBlinkIconEnumToString(defIcon) + "\n";
            // Plain on/off lamps: true prints "on", false or missing prints "off".
            output += "   HEST Icon:                  " + (hestLampIcon.Value ? "on" : "off") + "\n";
            output += "   Inhibit Lamp Icon:          " + (inhibitLampIcon.Value ? "on" : "off") + "\n";
            output += "   Check Engne Icon:           " + (checkEngineIcon.Value ? "on" : "off") + "\n";
            output += "   Yanmar NCD Error Icon:      " + (yanmarNcdErrorIcon.Value ? "on" : "off") + "\n";
            output += "   Stop Icon:                  " + (stopIcon.Value ? "on" : "off") + "\n";
            output += "   Down kW Icon:               " + (downKwIcon.Value ? "on" : "off") + "\n";
            output += "\n";
            output += "J1939 Parameters\n";
            // Torque and load pass different integer arguments from each other and from the 6553.5
            // used by the rows below.
            output += "   Engine Torque Percent:    " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(engineTorquePercent, 65410) + "\n";
            output += "   Engine Load Percent:      " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(engineLoadPercent, 65535) + "\n";
            // Ambient temperature is printed raw with its unit.
            output += "   Ambient Temperature:      " + ambientTemp.Value + " " +
                      ambientTemp.Unit + "\n";
            output += "   Fuel Economy Rate:        " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(fuelEconomyRate, 6553.5) + "\n";
            output += "   Oil Temperature:          " + 
                      DataMonCultureHelpers.QuantityToDisableOrValue(oilTemp, 6553.5) + "\n";
            // Only the single DTC read above is shown.
            output += "   DTC:                      " + 
                      DataMonCultureHelpers.DtcToString(dtc1) + "\n";
            output += "\n";
            output += "Switched Inputs\n";
            // The helper combines an input's state with its mode flag into one text value.
            output += "   Switched Input 1:      " +
                      DataMonCultureHelpers.SwitchedInputString(switchIn1.Value, switchIn1Mode.Value) + "\n";
            output += "   Switched Input 2:      " +
                      DataMonCultureHelpers.SwitchedInputString(switchIn2.Value, switchIn2Mode.Value) + "\n";
            output += "   Switched Input 3:      " +
                      DataMonCultureHelpers.SwitchedInputString(switchIn3.Value, switchIn3Mode.Value) + "\n";
            output += "   Switched Input 4:      " +
                      DataMonCultureHelpers.SwitchedInputString(switchIn4.Value, switchIn4Mode.Value) + "\n";
            output += "   Switched Input 5:      " +
                      DataMonCultureHelpers.SwitchedInputString(switchIn5.Value, switchIn5Mode.Value) + "\n";
            output += "\n";
            output += "Switched Outputs\n";
            // Outputs have no mode flag and print plain on/off.
            output += "   Switched Output 1:      " + (switchOut1.Value ? "on" : "off") + "\n";
            output += "   Switched Output 2:      " + (switchOut2.Value ? "on" : "off") + "\n";
            output += "   Switched Output 3:      " + (switchOut3.Value ? "on" : "off") + "\n";
            output += "   Switched Output 4:      " + (switchOut4.Value ? "on" : "off") + "\n";
            output += "   Switched Output 5:      " + (switchOut5.Value ? "on" : "off") + "\n";
            output += "   Switched Output 6:      " + (switchOut6.Value ? "on" : "off") + "\n";
            output += "\n";
            output += "Auxiliary Sensors\n";
            // Only an exact match with 65535 prints "---"; every other value, including 0, prints
            // with default formatting, e.g. 12.5 prints "12.5".
            output += "    Aux Sensor 1:      " + ((aux1.Value != 65535 ) ? aux1.Value.ToString() : "---") + "\n";
            output += "    Aux Sensor 2:      " + ((aux2.Value != 65535 ) ? aux2.Value.ToString() : "---") + "\n";
            output += "    Aux Sensor 3:      " + ((aux3.Value != 65535 ) ? aux3.Value.ToString() : "---") + "\n";
            output += "    Aux Sensor 4:      " + ((aux4.Value != 65535 ) ? aux4.Value.ToString() : "---") + "\n";
            output += "\n";
            output += "Messages\n";
            // Messages are printed verbatim with no extra formatting.
            output += "   Run Status:               " + runStatusMsg.Value + "\n";
            output += "   Event/Warning/Failure:    " + eventMsg.Value + "\n";
            output += "   Second Failure:           " + secondFailureMsg.Value + "\n";
            // The result ends with a newline after the last message row.
            return output;
        }

        /// <summary>
        /// Entry point for callers; wraps the helper so rendering never throws to the caller.
        /// </summary>
        public string GetViewAsString()
        {
            // Covers every lookup, cast and helper call, since all happen inside the helper.
            try
            {
                return GetViewAsStringHelper();
            }
            catch
            {
                // Any exception, such as a wrongly typed parameter or a null frame, yields null
                // and the exception details are discarded.
                return null;
            }
        }
    }
}
