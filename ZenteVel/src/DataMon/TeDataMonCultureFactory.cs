/*
 * Builds a multi-section plain-text report from one IDataMonGrp. The factory wraps a frame in a
 * new TeDataMonView. GetViewAsString calls GetViewAsStringHelper, which reads the timestamp by
 * property id and most other values by string key, puts defaults in place of missing values, and
 * appends labelled lines section by section. Any exception thrown while reading or formatting is
 * caught in GetViewAsString and turned into a null result. The view stores only the frame
 * reference and queries the frame again on every call.
 */
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.DataMon.Culture.Common;
using System;

namespace ZenteVel.DataMon
{
    /// <summary>
    /// Implements IDataMonViewFactory with no state of its own, so one instance can serve any
    /// number of frames.
    /// </summary>
    public class TeDataMonCultureFactory : IDataMonViewFactory
    {
        /// <summary>
        /// Builds a new TeDataMonView around the given frame on every call. Nothing is cached, and
        /// the frame is not checked for null here; a null frame only fails later, when the view
        /// reads from it.
        /// </summary>
        public IDataMonView CreateDataMonViewHelper(IDataMonGrp frame)
            => new TeDataMonView(frame);

        /// <summary>
        /// The interface entry point, which hands straight to CreateDataMonViewHelper so both
        /// produce the same kind of view.
        /// </summary>
        public IDataMonView CreateDataMonView(IDataMonGrp frame)
            => CreateDataMonViewHelper(frame);
    }

    /// <summary>
    /// Wraps a single frame and renders it as text on demand. Values are read from the frame each
    /// time a string is requested, never stored.
    /// </summary>
    public class TeDataMonView : IDataMonView
    {
        /// <summary>
        /// The only state of the view, assigned once in the constructor and read by every lookup in
        /// GetViewAsStringHelper.
        /// </summary>
        private readonly IDataMonGrp _frame;

        /// <summary>
        /// Keeps the reference as given; no validation or copy is made.
        /// </summary>
        public TeDataMonView(IDataMonGrp frame)
        {
            _frame = frame;
        }

        /// <summary>
        /// this method will try to return all the item in the IDataMonGrp as a string.
        /// </summary>
        public string GetViewAsStringHelper()
        {
            #region Local Variables
            // Each value is fetched with a direct cast. If the stored object has a different type,
            // the cast throws, and GetViewAsString reports that as null. The timestamp has no
            // fallback, so a missing value fails when its Value is read further down.
            DateTimeVal dateTime = (DateTimeVal)_frame.GetVal(PropertyId.Time_DateTime);
            var rdtStr = "";
            // The enum-like values (current state, AC config, DPF mode, the two icon states and
            // the DTC) get no fallback. A missing entry reaches its DataMonCultureHelpers
            // formatter as null, and that helper decides what text to show.
            var currentState = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_currentState");
            // The three unit values are also left possibly null, but the report itself prints
            // "----" for any that are missing.
            var temperUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_temperatureUnit");
            var pressUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_pressureUnit");
            var flowUnit = (UnitVal)_frame.GetDataParameter("com_ralsanix_data_fluidFlowRateUnit");
            // The `??` fallback applies only when the lookup returns null. For example, a frame
            // without a battery voltage entry still prints "0 V" instead of failing, because a
            // zero quantity with a fixed unit takes its place.
            var engineHours = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineHours") ?? new QuantityVal(0, "hr");
            var battVolt = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_batteryVoltage") ?? new QuantityVal(0, "V");
            var maintTime = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_maintenanceTime") ?? new QuantityVal(0, "hr");
            var curRunTime = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_currentRunTime") ?? new QuantityVal(0, "hr");
            var engSpeed = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineSpeed") ?? new QuantityVal(0, "RPM");
            var setSpeed = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_setSpeed") ?? new QuantityVal(0, "RPM");
            var acVoltConfig = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_acVoltConfig"); 
            var aPhVolt = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phAVoltage") ?? new QuantityVal(0, "V");
            var bPhVolt = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phBVoltage") ?? new QuantityVal(0, "V");
            var cPhVolt = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phCVoltage") ?? new QuantityVal(0, "V");
            var aPhAmp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phACurrent") ?? new QuantityVal(0, "A");
            var bPhAmp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phBCurrent") ?? new QuantityVal(0, "A");
            var cPhAmp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_phCCurrent") ?? new QuantityVal(0, "A");
            var acFreq = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acFreq") ?? new QuantityVal(0, "Hz");
            var acPwrFactor = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acPwrFactor") ?? new QuantityVal(0, " ");
            var acRealPwr = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acRealPwr") ?? new QuantityVal(0, "kW");
            var acAppPwr = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acApparentPwr") ?? new QuantityVal(0, "kW");
            var acReacPwr = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_acReactivePwr") ?? new QuantityVal(0, "kW");
            // Missing flags default to false, so they print as "disabled" or "off", exactly as an
            // explicit false would.
            var acCurrEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acCurrentEn") ?? new BoolVal(false);
            var acPwrEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acPwrDisEn") ?? new BoolVal(false);
            var acSingleLine = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_acSingle3WireLine") ?? new BoolVal(false);
            var sootPercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_sootPercent") ?? new QuantityVal(0, "kW");
            var ashPercent = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_ashPercent") ?? new QuantityVal(0, "kW");
            var timeSnceLastRgn = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_timeSinceLastRegen") ?? new QuantityVal(0, "kW");
            var exhuastGasTemp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_exhaustGasTemp") ?? new QuantityVal(0, "kW");
            var defLvl = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_defLevel") ?? new QuantityVal(0, "kW");
            var defTemp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_defTemp") ?? new QuantityVal(0, "kW");
            var dpfMode = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_dpfMode"); 
            var regenIconEn = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_regenIcon");
            var defIconEn = (CultureEnumVal)_frame.GetDataParameter("com_ralsanix_data_defIcon");
            var hestIconEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_hestLampIcon") ?? new BoolVal(false);
            var inhibitIconEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_inhibitLampIcon") ?? new BoolVal(false);
            var chkEngIconEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_checkEngineIcon") ?? new BoolVal(false);
            var yanNcdIcon = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_belbefenNcdErrorIcon") ?? new BoolVal(false);
            var stopIconEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_stopIcon") ?? new BoolVal(false);
            var derateIconEn = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_downKwIcon") ?? new BoolVal(false);
            var engTorqPer = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineTorquePercent") ?? new QuantityVal(0, "kW");
            var engDpfGas = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_DpfGasTemp") ?? new QuantityVal(0, "kW");
            var engLoadPer = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_engineLoadPercent") ?? new QuantityVal(0, "kW");
            var ambTemp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_ambientTemp") ?? new QuantityVal(0, "kW");
            var fuelEcoRate = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_fuelEconomyRate") ?? new QuantityVal(0, "kW");
            var oilTemp = (QuantityVal)_frame.GetDataParameter("com_ralsanix_data_oilTemp") ?? new QuantityVal(0, "kW");
            var dtcCode = (J1939DtcVal)_frame.GetDataParameter("com_ralsanix_data_activeDtc1");
            var swtIn1En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn1") ?? new BoolVal(false);
            var swtIn1Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn1Mode") ?? new BoolVal(false);
            var swtIn2En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn2") ?? new BoolVal(false);
            var swtIn2Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn2Mode") ?? new BoolVal(false);
            var swtIn3En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn3") ?? new BoolVal(false);
            var swtIn3Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn3Mode") ?? new BoolVal(false);
            var swtIn4En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn4") ?? new BoolVal(false);
            var swtIn4Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn4Mode") ?? new BoolVal(false);
            var swtIn5En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn5") ?? new BoolVal(false);
            var swtIn5Mode = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchIn5Mode") ?? new BoolVal(false);
            var swtOut1En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut1") ?? new BoolVal(false);
            var swtOut2En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut2") ?? new BoolVal(false);
            var swtOut3En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut3") ?? new BoolVal(false);
            var swtOut4En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut4") ?? new BoolVal(false);
            var swtOut5En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut5") ?? new BoolVal(false);
            var swtOut6En = (BoolVal)_frame.GetDataParameter("com_ralsanix_data_switchOut6") ?? new BoolVal(false);
            // Auxiliary sensors are plain doubles with a zero default. A missing sensor therefore
            // prints "0", not the placeholder used further down.
            var auxSnrVal1 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor1") ?? new DoubleVal(0);
            var auxSnrVal2 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor2") ?? new DoubleVal(0);
            var auxSnrVal3 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor3") ?? new DoubleVal(0);
            var auxSnrVal4 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor4") ?? new DoubleVal(0);
            var auxSnrVal5 = (DoubleVal)_frame.GetDataParameter("com_ralsanix_data_auxSensor5") ?? new DoubleVal(0);
            // Missing text messages fall back to the literal "----", which is printed as-is in the
            // Messages section.
            var runStatMsg = (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_RunStatusMsg") ?? new CultureStringVal("----");
            var eveWarnFailMsg = (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_eveWarnFailMsg") ?? new CultureStringVal("----");
            var fail2Msg = (CultureStringVal)_frame.GetDataParameter("com_ralsanix_data_fail2Msg") ?? new CultureStringVal("----");

            #endregion

            #region Construct data mon string

            // Converts the stored UTC time to the machine's local time zone. It is formatted with
            // the "F" full date-and-time pattern under a fixed en-US culture, so the header
            // wording does not change with the machine's culture. ConvertTimeFromUtc throws for a
            // value whose Kind is Local, and that ends as a null result.
            rdtStr = TimeZoneInfo.ConvertTimeFromUtc(dateTime.Value, TimeZoneInfo.Local).ToString("F", System.Globalization.CultureInfo.GetCultureInfo("en-US")) + "\n";
            // A blank line follows the header and each section except the last. The labels within
            // a section are padded to one width so the values line up, and each section has its
            // own width.
            rdtStr += "\n";

            rdtStr += "General" + "\n";
            // Numeric values inside these interpolated strings use the current culture, unlike the
            // en-US header above.
            rdtStr += $"   Current State:             {DataMonCultureHelpers.CurrentStateEnumToString(currentState)}" + "\n";
            rdtStr += $"   Engine Hours:              {engineHours.Value} {engineHours.Unit}" + "\n";
            rdtStr += $"   Battery Voltage:           {battVolt.Value} {battVolt.Unit}" + "\n";
            // A missing unit shows "----". When a unit is present, its Value goes in directly,
            // which requires that Value to be a string for the conditional to compile.
            rdtStr += $"   Temperature Units:         {(temperUnit != null ? temperUnit.Value : "----")}" + "\n";
            rdtStr += $"   Pressure Units:            {(pressUnit != null ? pressUnit.Value : "----")}" + "\n";
            rdtStr += $"   Flow Rate Units:           {(flowUnit != null ? flowUnit.Value : "----")}" + "\n";
            // The quantity and a number chosen for this field are handed to the helper, which
            // produces the whole text for the value. Each field passes its own number, so copying
            // a line to a new field means choosing that argument again.
            rdtStr += $"   Time Until Next Service    {DataMonCultureHelpers.QuantityToDisableOrValue(maintTime, -30333)}" + "\n";
            rdtStr += "\n";

            rdtStr += "Run Parameters" + "\n";
            rdtStr += $"   Current Run Time:      {curRunTime.Value} {curRunTime.Unit}" + "\n";
            rdtStr += $"   Engine Speed:          {engSpeed.Value} {engSpeed.Unit}" + "\n";
            // Here the helper gets the frame and two keys rather than a value read in advance, so
            // the lookups for these three rows happen inside DataMonCultureHelpers.EngOilFuel.
            rdtStr += $"   Engine Temperature:    {DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_engTemp", "com_ralsanix_data_engTempSw")}" + "\n";
            rdtStr += $"   Oil Pressure:          {DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_oilPress", "com_ralsanix_data_oilPressSw")}" + "\n";
            rdtStr += $"   Fuel Level:            {DataMonCultureHelpers.EngOilFuel(_frame, "com_ralsanix_data_fuelLvl", "com_ralsanix_data_fuelLvlSw")}" + "\n";
            // Uses the same helper as the service time, but with its own numeric argument.
            rdtStr += $"   Set Speed:             {DataMonCultureHelpers.QuantityToDisableOrValue(setSpeed, 65535)}" + "\n";
            rdtStr += "\n";

            rdtStr += "AC Parameters" + "\n";
            // The configuration enum goes to its own formatter, which also handles a missing
            // (null) value.
            rdtStr += $"   AC Group Config:                 {DataMonCultureHelpers.AcGroupConfigEnumToString(acVoltConfig)}" + "\n";
            rdtStr += $"   AC Voltage - Phase A:            {DataMonCultureHelpers.QuantityToDisableOrValue(aPhVolt, 6553.5)}" + "\n";
            rdtStr += $"   AC Voltage - Phase B:            {DataMonCultureHelpers.QuantityToDisableOrValue(bPhVolt, 6553.5)}" + "\n";
            rdtStr += $"   AC Voltage - Phase C:            {DataMonCultureHelpers.QuantityToDisableOrValue(cPhVolt, 6553.5)}" + "\n";
            rdtStr += $"   AC Current - Phase A:            {DataMonCultureHelpers.QuantityToDisableOrValue(aPhAmp, 6553.5)}" + "\n";
            rdtStr += $"   AC Current - Phase B:            {DataMonCultureHelpers.QuantityToDisableOrValue(bPhAmp, 6553.5)}" + "\n";
            rdtStr += $"   AC Current - Phase C:            {DataMonCultureHelpers.QuantityToDisableOrValue(cPhAmp, 6553.5)}" + "\n";
            // Frequency prints raw value and unit with no helper, so a missing entry shows as "0
            // Hz".
            rdtStr += $"   AC Frequency:                    {acFreq.Value} {acFreq.Unit}" + "\n";
            // The N3 format gives exactly three decimals, so 0.8 prints as "0.800". The fallback
            // unit is a single space, so a missing factor ends in "0.000" followed by that space.
            rdtStr += $"   AC Power Factor:                 {acPwrFactor.Value:N3} {acPwrFactor.Unit}" + "\n";
            rdtStr += $"   AC Real Power:                   {DataMonCultureHelpers.QuantityToDisableOrValue(acRealPwr, 6553.5)}" + "\n";
            rdtStr += $"   AC Apparent Power:               {DataMonCultureHelpers.QuantityToDisableOrValue(acAppPwr, 6553.5)}" + "\n";
            rdtStr += $"   AC Reactive Power:               {DataMonCultureHelpers.QuantityToDisableOrValue(acReacPwr, 6553.5)}" + "\n";
            // Both display flags map true to "enabled" and false (or missing) to "disabled".
            rdtStr += $"   AC Current:                      {(acCurrEn.Value ? "enabled" : "disabled")}" + "\n";
            rdtStr += $"   AC Power Display:                {(acPwrEn.Value ? "enabled" : "disabled")}" + "\n";
            // True selects "A-C". False, or a missing entry, selects "A-B".
            rdtStr += $"   Single-Phase Three-Wire Line:    {(acSingleLine.Value ? "A-C" : "A-B")}" + "\n";
            rdtStr += "\n";

            rdtStr += "Aftertreatment Parameters" + "\n";
            rdtStr += $"   Soot Percent:               {DataMonCultureHelpers.QuantityToDisableOrValue(sootPercent, 6553.5)}" + "\n";
            rdtStr += $"   Ash Percent:                {DataMonCultureHelpers.QuantityToDisableOrValue(ashPercent, 6553.5)}" + "\n";
            // Time since last regen is printed raw with its unit, unlike the neighbouring rows,
            // which go through QuantityToDisableOrValue.
            rdtStr += $"   Time Since Last Regen:      {timeSnceLastRgn.Value} {timeSnceLastRgn.Unit}" + "\n";
            rdtStr += $"   Exhaust Gas Temperature:    {DataMonCultureHelpers.QuantityToDisableOrValue(exhuastGasTemp, 6553.5)}" + "\n";
            rdtStr += $"   DEF Level:                  {DataMonCultureHelpers.QuantityToDisableOrValue(defLvl, 6553.5)}" + "\n";
            rdtStr += $"   DEF Temperature:            {DataMonCultureHelpers.QuantityToDisableOrValue(defTemp, 6553.5)}" + "\n";
            // DPF mode and the two icons below are enum values passed straight to their
            // formatters, null included.
            rdtStr += $"   DPF Mode:                   {DataMonCultureHelpers.DpfModeEnumToString(dpfMode)}" + "\n";
            rdtStr += $"   DPF Gas Temperature:        {DataMonCultureHelpers.QuantityToDisableOrValue(engDpfGas, 6553.5)}" + "\n";
            // The regen and DEF icons share one formatter, while the remaining icon rows are plain
            // booleans shown as "on" or "off".
            rdtStr += $"   Regen Icon:                 {DataMonCultureHelpers.OffSolidBlinkIconEnumToString(regenIconEn)}" + "\n";
            rdtStr += $"   DEF Icon:                   {DataMonCultureHelpers.OffSolidBlinkIconEnumToString(defIconEn)}" + "\n";
            rdtStr += $"   HEST Icon:                  {(hestIconEn.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Inhibit Lamp Icon:          {(inhibitIconEn.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Check Engne Icon:           {(chkEngIconEn.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Belbefen NCD Error Icon:      {(yanNcdIcon.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Stop Icon:                  {(stopIconEn.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Down kW Icon:               {(derateIconEn.Value ? "on" : "off")}" + "\n";
            rdtStr += "\n";

            rdtStr += "J1939 Parameters" + "\n";
            // Torque and load pass different numbers to the helper from the other quantities in
            // this section, so the argument is not interchangeable between rows.
            rdtStr += $"   Engine Torque Percent:    {DataMonCultureHelpers.QuantityToDisableOrValue(engTorqPer, 65410)}" + "\n";
            rdtStr += $"   Engine Load Percent:      {DataMonCultureHelpers.QuantityToDisableOrValue(engLoadPer, 65535)}" + "\n";
            rdtStr += $"   Ambient Temperature:      {ambTemp.Value} {ambTemp.Unit}" + "\n";
            rdtStr += $"   Fuel Economy Rate:        {DataMonCultureHelpers.QuantityToDisableOrValue(fuelEcoRate, 6553.5)}" + "\n";
            rdtStr += $"   Oil Temperature:          {DataMonCultureHelpers.QuantityToDisableOrValue(oilTemp, 6553.5)}" + "\n";
            // Only the first active DTC entry is read and shown, and a missing one reaches
            // DtcToString as null.
            rdtStr += $"   DTC:                      {DataMonCultureHelpers.DtcToString(dtcCode)}" + "\n";
            rdtStr += "\n";

            rdtStr += "Switched Inputs" + "\n";
            // Each input row combines its enable flag and mode flag in SwitchedInputString. A
            // missing flag counts as false.
            rdtStr += $"   Switched Input 1:      {DataMonCultureHelpers.SwitchedInputString(swtIn1En.Value, swtIn1Mode.Value)}" + "\n";
            rdtStr += $"   Switched Input 2:      {DataMonCultureHelpers.SwitchedInputString(swtIn2En.Value, swtIn2Mode.Value)}" + "\n";
            rdtStr += $"   Switched Input 3:      {DataMonCultureHelpers.SwitchedInputString(swtIn3En.Value, swtIn3Mode.Value)}" + "\n";
            rdtStr += $"   Switched Input 4:      {DataMonCultureHelpers.SwitchedInputString(swtIn4En.Value, swtIn4Mode.Value)}" + "\n";
            rdtStr += $"   Switched Input 5:      {DataMonCultureHelpers.SwitchedInputString(swtIn5En.Value, swtIn5Mode.Value)}" + "\n";
            rdtStr += "\n";

            rdtStr += "Switched Outputs" + "\n";
            // Outputs have no mode flag, only an enable flag that prints as "on" or "off".
            rdtStr += $"   Switched Output 1:      {(swtOut1En.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Switched Output 2:      {(swtOut2En.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Switched Output 3:      {(swtOut3En.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Switched Output 4:      {(swtOut4En.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Switched Output 5:      {(swtOut5En.Value ? "on" : "off")}" + "\n";
            rdtStr += $"   Switched Output 6:      {(swtOut6En.Value ? "on" : "off")}" + "\n";
            rdtStr += "\n";

            rdtStr += "Auxiliary Sensors" + "\n";
            // A raw value of exactly 65535 prints "---". Any other value goes through the default
            // double ToString, so 12.5 prints "12.5" and the zero fallback prints "0".
            rdtStr += $"    Aux Sensor 1:      {(auxSnrVal1.Value != 65535 ? auxSnrVal1.Value.ToString() : "---")}" + "\n";
            rdtStr += $"    Aux Sensor 2:      {(auxSnrVal2.Value != 65535 ? auxSnrVal2.Value.ToString() : "---")}" + "\n";
            rdtStr += $"    Aux Sensor 3:      {(auxSnrVal3.Value != 65535 ? auxSnrVal3.Value.ToString() : "---")}" + "\n";
            rdtStr += $"    Aux Sensor 4:      {(auxSnrVal4.Value != 65535 ? auxSnrVal4.Value.ToString() : "---")}" + "\n";
            rdtStr += $"    Aux Sensor 5:      {(auxSnrVal5.Value != 65535 ? auxSnrVal5.Value.ToString() : "---")}" + "\n";
            rdtStr += "\n";

            rdtStr += "Messages" + "\n";
            // Messages go out as their Value text, so a missing message shows the "----" fallback
            // from above.
            rdtStr += $"   Run Status:               {runStatMsg.Value}" + "\n";
            rdtStr += $"   Event/Warning/Failure:    {eveWarnFailMsg.Value}" + "\n";
            rdtStr += $"   Second Failure:           {fail2Msg.Value}" + "\n";


            #endregion

            // The result ends with the newline after the last message line, with no trailing blank
            // line. It is never null here, because failures surface as exceptions.
            return rdtStr;
        }

        /// <summary>
        /// first try and get the dmon view as a string. if this fails null will be returned.
        /// this method is not supposed to throw an exceptions. instead, returning null will
        /// indicate failure.
        /// </summary>
        public string GetViewAsString()
        {
            // Any exception from the helper is swallowed here, whatever its type, such as a failed
            // cast, a null dereference or a time-zone conversion error, and becomes a null return.
            try
            {
                return GetViewAsStringHelper();
            }
            catch
            {
                // Callers must treat null as "no view could be built". The exception and its cause
                // are not logged or passed on.
                return null;
            }
        }

        
    }
}
