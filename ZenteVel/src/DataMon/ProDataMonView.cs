/*
 * Renders one monitoring data group as a multi-section plain-text report. The public
 * GetViewAsString wraps the private builder in a catch-all, so the caller gets either the whole
 * text or null. The builder reads a timestamp through GetVal and most other fields through
 * GetDataParameter on the single group given to the constructor, each keyed by a fixed string. It
 * casts each result to its expected value type, substitutes a default for many absent entries,
 * then appends labelled lines section by section. Enums, DTCs, switched inputs and several
 * quantities are formatted by DataMonCultureHelpers, while booleans and auxiliary sensors are
 * formatted inline.
 */
using System;
using System.Globalization;
using ZenteVel.DataHandlers;
using ZenteVel.DataMon.Culture.Common;

namespace ZenteVel.DataMon
{
    /// <summary>
    /// Implements IDataMonView for one data group fixed at construction. It holds no cached text,
    /// so every build reads the group again and reflects its values at that moment.
    /// </summary>
    public class ProDataMonView : IDataMonView
    {
        /// <summary>
        /// The only state of the view: set once in the constructor and read on every build.
        /// </summary>
        private readonly IDataMonGrp _frame;

        /// <summary>
        /// Stores the group reference without checking it. A null group is only noticed when the
        /// view is built, where the first access throws and GetViewAsString returns null.
        /// </summary>
        public ProDataMonView(IDataMonGrp frame)
        {
            _frame = frame;
        }

        /// <summary>
        /// Builds the report by repeated string concatenation in a fixed section order: timestamp,
        /// General, Run Parameters, AC Parameters, Aftertreatment Parameters, J1939 Parameters,
        /// Switched Inputs, Switched Outputs, Auxiliary Sensors, Messages. Each section reads its
        /// values just before writing them. Label padding differs between sections, so columns line
        /// up only within a section. This method can throw, so callers should go through
        /// GetViewAsString.
        /// </summary>
        private string GetViewAsStringHelper()
        {
            // The timestamp is cast with no fallback. A missing entry, or one of another type,
            // throws here and the whole report becomes null through GetViewAsString.
            var time = (DateTimeVal)_frame.GetVal(ConfigSettings.Evaluation.PropertyId.Time_DateTime);
            // The stored time is treated as UTC and shifted to the machine's local zone. It is
            // then formatted with the en-US full date/time pattern "F", so this header follows a
            // fixed culture while later numbers follow the current one. ConvertTimeFromUtc throws
            // ArgumentException when the value's Kind is Local, which also ends in a null report.
            var strView = TimeZoneInfo.ConvertTimeFromUtc(time.Value, TimeZoneInfo.Local).ToString("F", System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\n";

            // The state gets no default, so a missing entry reaches CurrentStateEnumToString as
            // null and that helper decides what is printed.
            var currentState = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_currentState");
            // This is the cast-then-?? pattern used throughout. An absent parameter casts to null,
            // and ?? substitutes a zero quantity with a fixed unit, so the later .Value and .Unit
            // reads never see null. A present parameter of a different type is not defaulted: the
            // cast throws InvalidCastException, and the report is lost.
            var engineHours = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineHours") ?? new QuantityVal(0, "hr");
            var batteryVoltage = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_batteryVoltage") ?? new QuantityVal(0, "V");
            // The three unit values get no default. The unit lines below test each one for null
            // and print "----" in its place.
            var temperatureUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_temperatureUnit");
            var pressureUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_pressureUnit");
            var fluidFlowRateUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_fluidFlowRateUnit");
            var timeUntilNextService = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_maintenanceTime") ?? new QuantityVal(0, "hr");

            // An empty line separates the timestamp header from the first section. Every section
            // below starts the same way, with an empty line and then a heading.
            strView += "\n";
            strView += "General\n";
            strView += "   Current State:             " + DataMonCultureHelpers.CurrentStateEnumToString(currentState) + "\n";
            // Value and unit are joined with one space. A numeric Value is converted with the
            // current culture, so 1234.5 hr prints "1234.5 hr" under en-US and "1234,5 hr" under
            // de-DE. A missing entry prints "0 hr".
            strView += "   Engine Hours:              " + engineHours.Value + " " + engineHours.Unit + "\n";
            strView += "   Battery Voltage:           " + batteryVoltage.Value + " " + batteryVoltage.Unit + "\n";
            // A missing unit prints "----"; a present one prints its Value unchanged.
            strView += "   Temperature Units:         " + (temperatureUnit != null ? temperatureUnit.Value : "----") + "\n";
            strView += "   Pressure Units:            " + (pressureUnit != null ? pressureUnit.Value : "----") + "\n";
            strView += "   Flow Rate Units:           " + (fluidFlowRateUnit != null ? fluidFlowRateUnit.Value : "----") + "\n";
            // The helper receives the quantity plus a per-field number, here -30333. The same
            // helper gets 65535 for set speed and 6553.5 for most AC and aftertreatment fields, so
            // each field's number must move with it if lines are added or reordered. An absent
            // entry is passed as the 0 hr default.
            strView += "   Time Until Next Service    " + DataMonCultureHelpers.QuantityToDisableOrValue(timeUntilNextService, -30333d) + "\n";

            // Run-time and speed quantities default to zero with fixed units, so their lines
            // always print a number.
            var currentRunTime = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_currentRunTime") ?? new QuantityVal(0, "hr");
            var engineSpeed = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineSpeed") ?? new QuantityVal(0, "RPM");
            var setSpeed = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_setSpeed") ?? new QuantityVal(0, "RPM");

            strView += "\n";
            strView += "Run Parameters\n";
            strView += "   Current Run Time:      " + currentRunTime.Value + " " + currentRunTime.Unit + "\n";
            strView += "   Engine Speed:          " + engineSpeed.Value + " " + engineSpeed.Unit + "\n";
            // EngOilFuel is given the group itself and two parameter keys, so it performs its own
            // lookups. None of the values read above feed these three lines.
            strView += "   Engine Temperature:    " + DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_engTemp", "com_ralsanix_data_engTempSw") + "\n";
            strView += "   Oil Pressure:          " + DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_oilPress", "com_ralsanix_data_oilPressSw") + "\n";
            strView += "   Fuel Level:            " + DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_fuelLvl", "com_ralsanix_data_fuelLvlSw") + "\n";
            // Set speed passes through the helper with 65535, while engine speed two lines up is
            // printed raw.
            strView += "   Set Speed:             " + DataMonCultureHelpers.QuantityToDisableOrValue(setSpeed, 65535d) + "\n";

            // AC group config gets no default and reaches its helper possibly null. The other AC
            // quantities default to zero and the flags default to false.
            var acGroupConfig = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_acVoltConfig");
            var acVoltagePhaseA = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phAVoltage") ?? new QuantityVal(0, "V");
            var acVoltagePhaseB = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phBVoltage") ?? new QuantityVal(0, "V");
            var acVoltagePhaseC = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phCVoltage") ?? new QuantityVal(0, "V");
            var acCurrentPhaseA = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phACurrent") ?? new QuantityVal(0, "A");
            var acCurrentPhaseB = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phBCurrent") ?? new QuantityVal(0, "A");
            var acCurrentPhaseC = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phCCurrent") ?? new QuantityVal(0, "A");
            var acFrequency = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acFreq") ?? new QuantityVal(0, "Hz");
            // The power factor's default unit is a single space. A missing factor therefore prints
            // "0.000" followed by two spaces.
            var acPowerFactor = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acPwrFactor") ?? new QuantityVal(0, " ");
            var acRealPower = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acRealPwr") ?? new QuantityVal(0, "kW");
            var acApparentPower = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acApparentPwr") ?? new QuantityVal(0, "kW");
            var acReactivePower = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acReactivePwr") ?? new QuantityVal(0, "kW");
            // These three flags default to false, so an absent entry prints "disabled", "disabled"
            // and "A-B".
            var acCurrentEnabled = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acCurrentEn") ?? new BoolVal(false);
            var acPowerDisplayEnabled = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acPwrDisEn") ?? new BoolVal(false);
            var acSingle3WireLine = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acSingle3WireLine") ?? new BoolVal(false);

            strView += "\n";
            strView += "AC Parameters\n";
            // AcGroupConfigEnumToString may receive null when the config entry is absent.
            strView += "   AC Group Config:                 " + DataMonCultureHelpers.AcGroupConfigEnumToString(acGroupConfig) + "\n";
            // Phase voltages, phase currents and the three power figures all pass 6553.5 to the
            // helper.
            strView += "   AC Voltage - Phase A:            " + DataMonCultureHelpers.QuantityToDisableOrValue(acVoltagePhaseA, 6553.5) + "\n";
            strView += "   AC Voltage - Phase B:            " + DataMonCultureHelpers.QuantityToDisableOrValue(acVoltagePhaseB, 6553.5) + "\n";
            strView += "   AC Voltage - Phase C:            " + DataMonCultureHelpers.QuantityToDisableOrValue(acVoltagePhaseC, 6553.5) + "\n";
            strView += "   AC Current - Phase A:            " + DataMonCultureHelpers.QuantityToDisableOrValue(acCurrentPhaseA, 6553.5) + "\n";
            strView += "   AC Current - Phase B:            " + DataMonCultureHelpers.QuantityToDisableOrValue(acCurrentPhaseB, 6553.5) + "\n";
            strView += "   AC Current - Phase C:            " + DataMonCultureHelpers.QuantityToDisableOrValue(acCurrentPhaseC, 6553.5) + "\n";
            // Frequency bypasses the helper and prints Value and Unit raw, so no per-field number
            // is applied to it.
            strView += "   AC Frequency:                    " + acFrequency.Value + " " + acFrequency.Unit + "\n";
            // N3 gives three decimals with group separators in the current culture: 0.85 becomes
            // "0.850" and 1234.5678 becomes "1,234.568" under en-US.
            strView += "   AC Power Factor:                 " + acPowerFactor.Value.ToString("N3") + " " + acPowerFactor.Unit + "\n";
            strView += "   AC Real Power:                   " + DataMonCultureHelpers.QuantityToDisableOrValue(acRealPower, 6553.5) + "\n";
            strView += "   AC Apparent Power:               " + DataMonCultureHelpers.QuantityToDisableOrValue(acApparentPower, 6553.5) + "\n";
            strView += "   AC Reactive Power:               " + DataMonCultureHelpers.QuantityToDisableOrValue(acReactivePower, 6553.5) + "\n";
            // True prints "enabled"; false or a missing entry prints "disabled".
            strView += "   AC Current:                      " + (acCurrentEnabled.Value ? "enabled" : "disabled") + "\n";
            strView += "   AC Power Display:                " + (acPowerDisplayEnabled.Value ? "enabled" : "disabled") + "\n";
            // True selects "A-C"; false or a missing entry selects "A-B".
            strView += "   Single-Phase Three-Wire Line:    " + (acSingle3WireLine.Value ? "A-C" : "A-B") + "\n";

            // Aftertreatment quantities default to zero with a fixed unit, so a missing entry
            // still gives the helper or the raw print a non-null quantity.
            var sootPercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_sootPercent") ?? new QuantityVal(0, "kW");
            var ashPercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_ashPercent") ?? new QuantityVal(0, "kW");
            var timeSinceLastRegen = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_timeSinceLastRegen") ?? new QuantityVal(0, "kW");
            var exhaustGasTemperature = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_exhaustGasTemp") ?? new QuantityVal(0, "kW");
            var defLevel = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_defLevel") ?? new QuantityVal(0, "kW");
            var defTemperature = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_defTemp") ?? new QuantityVal(0, "kW");
            // DPF mode and the regen and DEF icons have no default and reach their helpers
            // possibly null. The lamp flags below default to false and print "off".
            var dpfMode = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_dpfMode");
            var dpfGasTemp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_DpfGasTemp") ?? new QuantityVal(0, "kW");
            var regenIcon = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_regenIcon");
            var defIcon = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_defIcon");
            var hestLampIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_hestLampIcon") ?? new BoolVal(false);
            var inhibitLampIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_inhibitLampIcon") ?? new BoolVal(false);
            var checkEngineIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_checkEngineIcon") ?? new BoolVal(false);
            var yanmarNcdErrorIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_yanmarNcdErrorIcon") ?? new BoolVal(false);
            var stopIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_stopIcon") ?? new BoolVal(false);
            var downKwIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_downKwIcon") ?? new BoolVal(false);

            strView += "\n";
            strView += "Aftertreatment Parameters\n";
            // Soot, ash, exhaust gas, DEF and DPF gas values all pass 6553.5 to the helper.
            strView += "   Soot Percent:               " + DataMonCultureHelpers.QuantityToDisableOrValue(sootPercent, 6553.5) + "\n";
            strView += "   Ash Percent:                " + DataMonCultureHelpers.QuantityToDisableOrValue(ashPercent, 6553.5) + "\n";
            // Time since last regen is printed raw, without the helper, as are current run time,
            // engine speed, frequency and ambient temperature.
            strView += "   Time Since Last Regen:      " + timeSinceLastRegen.Value + " " + timeSinceLastRegen.Unit + "\n";
            strView += "   Exhaust Gas Temperature:    " + DataMonCultureHelpers.QuantityToDisableOrValue(exhaustGasTemperature, 6553.5) + "\n";
            strView += "   DEF Level:                  " + DataMonCultureHelpers.QuantityToDisableOrValue(defLevel, 6553.5) + "\n";
            strView += "   DEF Temperature:            " + DataMonCultureHelpers.QuantityToDisableOrValue(defTemperature, 6553.5) + "\n";
            strView += "   DPF Mode:                   " + DataMonCultureHelpers.DpfModeEnumToString(dpfMode) + "\n";
            strView += "   DPF Gas Temperature:        " + DataMonCultureHelpers.QuantityToDisableOrValue(dpfGasTemp, 6553.5) + "\n";
            // Regen and DEF icons share OffSolidBlinkIconEnumToString, so both are rendered by the
            // same mapping.
            strView += "   Regen Icon:                 " + DataMonCultureHelpers.OffSolidBlinkIconEnumToString(regenIcon) + "\n";
            strView += "   DEF Icon:                   " + DataMonCultureHelpers.OffSolidBlinkIconEnumToString(defIcon) + "\n";
            // Each lamp flag maps true to "on" and false or missing to "off".
            strView += "   HEST Icon:                  " + (hestLampIcon.Value ? "on" : "off") + "\n";
            strView += "   Inhibit Lamp Icon:          " + (inhibitLampIcon.Value ? "on" : "off") + "\n";
            strView += "   Check Engne Icon:           " + (checkEngineIcon.Value ? "on" : "off") + "\n";
            strView += "   Yanmar NCD Error Icon:      " + (yanmarNcdErrorIcon.Value ? "on" : "off") + "\n";
            strView += "   Stop Icon:                  " + (stopIcon.Value ? "on" : "off") + "\n";
            strView += "   Down kW Icon:               " + (downKwIcon.Value ? "on" : "off") + "\n";

            // J1939 quantities default to zero with a fixed unit, like the groups above.
            var engineTorquePercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineTorquePercent") ?? new QuantityVal(0, "kW");
            var engineLoadPercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineLoadPercent") ?? new QuantityVal(0, "kW");
            var ambientTemperature = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_ambientTemp") ?? new QuantityVal(0, "kW");
            var fuelEconomyRate = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_fuelEconomyRate") ?? new QuantityVal(0, "kW");
            var oilTemperature = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_oilTemp") ?? new QuantityVal(0, "kW");

            // The DTC has no default, so DtcToString receives null when the entry is absent.
            var dtc = (J1939DtcVal)_frame.GetDataParameter("com_ralsanix_data_activeDtc1");
            strView += "\n";
            strView += "J1939 Parameters\n";
            // Torque passes 65410 to the helper, while load on the next line passes 0xFFFF
            // (65535). The two numbers differ even though both are percent fields.
            strView += "   Engine Torque Percent:    " + DataMonCultureHelpers.QuantityToDisableOrValue(engineTorquePercent, 65410d) + "\n";
            strView += "   Engine Load Percent:      " + DataMonCultureHelpers.QuantityToDisableOrValue(engineLoadPercent, 0xFFFF) + "\n";
            // Ambient temperature is printed raw rather than through the helper.
            strView += "   Ambient Temperature:      " + ambientTemperature.Value + " " + ambientTemperature.Unit + "\n";
            strView += "   Fuel Economy Rate:        " + DataMonCultureHelpers.QuantityToDisableOrValue(fuelEconomyRate, 6553.5) + "\n";
            strView += "   Oil Temperature:          " + DataMonCultureHelpers.QuantityToDisableOrValue(oilTemperature, 6553.5) + "\n";
            strView += "   DTC:                      " + DataMonCultureHelpers.DtcToString(dtc) + "\n";

            // Each of the twelve inputs has a state flag and a mode flag. Both default to false
            // when absent.
            var switchedInput1 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn1") ?? new BoolVal(false);
            var switchedInput1Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn1Mode") ?? new BoolVal(false);
            var switchedInput2 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn2") ?? new BoolVal(false);
            var switchedInput2Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn2Mode") ?? new BoolVal(false);
            var switchedInput3 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn3") ?? new BoolVal(false);
            var switchedInput3Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn3Mode") ?? new BoolVal(false);
            var switchedInput4 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn4") ?? new BoolVal(false);
            var switchedInput4Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn4Mode") ?? new BoolVal(false);
            var switchedInput5 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn5") ?? new BoolVal(false);
            var switchedInput5Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn5Mode") ?? new BoolVal(false);
            var switchedInput6 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn6") ?? new BoolVal(false);
            var switchedInput6Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn6Mode") ?? new BoolVal(false);
            var switchedInput7 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn7") ?? new BoolVal(false);
            var switchedInput7Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn7Mode") ?? new BoolVal(false);
            var switchedInput8 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn8") ?? new BoolVal(false);
            var switchedInput8Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn8Mode") ?? new BoolVal(false);
            var switchedInput9 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn9") ?? new BoolVal(false);
            var switchedInput9Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn9Mode") ?? new BoolVal(false);
            var switchedInput10 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn10") ?? new BoolVal(false);
            var switchedInput10Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn10Mode") ?? new BoolVal(false);
            var switchedInput11 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn11") ?? new BoolVal(false);
            var switchedInput11Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn11Mode") ?? new BoolVal(false);
            var switchedInput12 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn12") ?? new BoolVal(false);
            var switchedInput12Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn12Mode") ?? new BoolVal(false);

            strView += "\n";
            strView += "Switched Inputs\n";
            // SwitchedInputString receives only the bare bool values, so a missing input and mode
            // arrive as false, false and cannot be told apart from a real false pair.
            strView += "   Switched Input 1:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput1.Value, switchedInput1Mode.Value) + "\n";
            strView += "   Switched Input 2:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput2.Value, switchedInput2Mode.Value) + "\n";
            strView += "   Switched Input 3:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput3.Value, switchedInput3Mode.Value) + "\n";
            strView += "   Switched Input 4:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput4.Value, switchedInput4Mode.Value) + "\n";
            strView += "   Switched Input 5:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput5.Value, switchedInput5Mode.Value) + "\n";
            strView += "   Switched Input 6:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput6.Value, switchedInput6Mode.Value) + "\n";
            strView += "   Switched Input 7:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput7.Value, switchedInput7Mode.Value) + "\n";
            strView += "   Switched Input 8:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput8.Value, switchedInput8Mode.Value) + "\n";
            strView += "   Switched Input 9:       " + DataMonCultureHelpers.SwitchedInputString(switchedInput9.Value, switchedInput9Mode.Value) + "\n";
            strView += "   Switched Input 10:      " + DataMonCultureHelpers.SwitchedInputString(switchedInput10.Value, switchedInput10Mode.Value) + "\n";
            strView += "   Switched Input 11:      " + DataMonCultureHelpers.SwitchedInputString(switchedInput11.Value, switchedInput11Mode.Value) + "\n";
            strView += "   Switched Input 12:      " + DataMonCultureHelpers.SwitchedInputString(switchedInput12.Value, switchedInput12Mode.Value) + "\n";

            // The ten outputs default to false, so a missing entry prints "off", the same as a
            // real off state.
            var switchedOutput1 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut1") ?? new BoolVal(false);
            var switchedOutput2 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut2") ?? new BoolVal(false);
            var switchedOutput3 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut3") ?? new BoolVal(false);
            var switchedOutput4 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut4") ?? new BoolVal(false);
            var switchedOutput5 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut5") ?? new BoolVal(false);
            var switchedOutput6 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut6") ?? new BoolVal(false);
            var switchedOutput7 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut7") ?? new BoolVal(false);
            var switchedOutput8 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut8") ?? new BoolVal(false);
            var switchedOutput9 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut9") ?? new BoolVal(false);
            var switchedOutput10 = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut10") ?? new BoolVal(false);

            strView += "\n";
            strView += "Switched Outputs\n";
            // True prints "on"; false or missing prints "off".
            strView += "   Switched Output 1:       " + (switchedOutput1.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 2:       " + (switchedOutput2.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 3:       " + (switchedOutput3.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 4:       " + (switchedOutput4.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 5:       " + (switchedOutput5.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 6:       " + (switchedOutput6.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 7:       " + (switchedOutput7.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 8:       " + (switchedOutput8.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 9:       " + (switchedOutput9.Value ? "on" : "off") + "\n";
            strView += "   Switched Output 10:      " + (switchedOutput10.Value ? "on" : "off") + "\n";

            // Aux sensors are plain DoubleVal values with no unit. An absent one defaults to 0.0,
            // which prints "0" rather than "---".
            var auxSensor1 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor1") ?? new DoubleVal(0.0);
            var auxSensor2 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor2") ?? new DoubleVal(0.0);
            var auxSensor3 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor3") ?? new DoubleVal(0.0);
            var auxSensor4 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor4") ?? new DoubleVal(0.0);
            var auxSensor5 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor5") ?? new DoubleVal(0.0);
            var auxSensor6 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor6") ?? new DoubleVal(0.0);
            var auxSensor7 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor7") ?? new DoubleVal(0.0);
            var auxSensor8 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor8") ?? new DoubleVal(0.0);
            var auxSensor9 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor9") ?? new DoubleVal(0.0);
            var auxSensor10 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor10") ?? new DoubleVal(0.0);

            strView += "\n";
            strView += "Auxiliary Sensors\n";
            // Only a value exactly equal to 65535.0 prints "---". A value of 65534.9 prints as
            // "65534.9" under en-US, since ToString uses the current culture.
            strView += "    Aux Sensor 1:       " + (auxSensor1.Value != 65535d ? auxSensor1.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 2:       " + (auxSensor2.Value != 65535d ? auxSensor2.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 3:       " + (auxSensor3.Value != 65535d ? auxSensor3.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 4:       " + (auxSensor4.Value != 65535d ? auxSensor4.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 5:       " + (auxSensor5.Value != 65535d ? auxSensor5.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 6:       " + (auxSensor6.Value != 65535d ? auxSensor6.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 7:       " + (auxSensor7.Value != 65535d ? auxSensor7.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 8:       " + (auxSensor8.Value != 65535d ? auxSensor8.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 9:       " + (auxSensor9.Value != 65535d ? auxSensor9.Value.ToString() : "---") + "\n";
            strView += "    Aux Sensor 10:      " + (auxSensor10.Value != 65535d ? auxSensor10.Value.ToString() : "---") + "\n";

            // The three messages default to a CultureStringVal holding "----", so a missing
            // message prints "----" rather than an empty field.
            var runStatusMsg = (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_RunStatusMsg") ?? new CultureStringVal("----");
            var eventWarningFailureMsg = (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_eveWarnFailMsg") ?? new CultureStringVal("----");
            var secondFailureMsg = (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_fail2Msg") ?? new CultureStringVal("----");

            strView += "\n";
            strView += "Messages\n";
            // Value is appended as is, with no trimming or escaping; a message containing a
            // newline would break the one-line-per-field layout.
            strView += "   Run Status:               " + runStatusMsg.Value + "\n";
            strView += "   Event/Warning/Failure:    " + eventWarningFailureMsg.Value + "\n";
            strView += "   Second Failure:           " + secondFailureMsg.Value + "\n";

            // The returned text always ends with a newline after the last message line.
            return strView;
        }

        /// <summary>
        /// Public entry point. Any exception raised while building is swallowed, and null is
        /// returned instead of a partial report. Causes include a bad cast, a missing timestamp, a
        /// null group, a failed time conversion or a helper error. Callers must check for null and
        /// receive no detail about the cause.
        /// </summary>
        public string GetViewAsString()
        {
            try
            {
                // Returning from inside try places every exception from the builder, and from the
                // helpers it calls, under the catch below.
                return GetViewAsStringHelper();
            }
            catch
            {
                // silently fail to create a data mon
                return null;
            }
        }
    }
}
