using System;
using ZenteVel.Sender;
namespace ZenteVel.Sender.InputType
{
    /// <summary>
    /// Models the input circuit. Resistance goes through a pullup divider with an optional shunt,
    /// current through a sense resistor, and voltage directly; the result is multiplied by the gain
    /// and scaled against the ADC reference.
    /// </summary>
    public class CircuitAnalogType : AnalogInputType
    {
        //The Gain which is the factor  ADC Microvolt
        private double _Gain;
        //The reference point for the voltage corresponding to a certain point on the ADC
        private double _AdcRefVolt;
        private double _Resistor;
        //Weather the resistor is external or internal
        private bool _External;
        //The voltage at the source
        private double _SourceVoltage;
        //The pullup resistance of the circuit
        private double _PullupResistance;
        //The optional resistor which shunts the sensor - used with high resistance
        private double? _GainLoad;

        #region Public Member Functions
        /// <summary>
        /// Creates a resistance input type.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DeviceKey"></param>
        /// <param name="ControlId"></param>
        /// <param name="Gain"></param>
        /// <param name="MaxAdcCount"></param>
        /// <param name="AdcRefVolt"></param>
        /// <param name="SourceVoltage"></param>
        /// <param name="PullupResistance"></param>
        /// <param name="GainLoad"></param>
        /// <returns></returns>
        public static CircuitAnalogType CreateResistance(string Key,
                                                         byte DeviceKey,
                                                         byte ControlId,
                                                         double Gain,
                                                         double MaxAdcCount,
                                                         double AdcRefVolt,
                                                         double SourceVoltage,
                                                         double PullupResistance,
                                                         double? GainLoad)
        {
            var Type = new CircuitAnalogType(Key, DeviceKey, ControlId, SenderType.Resistance, Gain, MaxAdcCount, AdcRefVolt);

            //Private setters for this device
            Type._SourceVoltage = SourceVoltage;
            Type._PullupResistance = PullupResistance;
            Type._GainLoad = GainLoad;

            return Type;
        }

        /// <summary>
        /// Creates a voltage input type.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DeviceKey"></param>
        /// <param name="ControlId"></param>
        /// <param name="Gain"></param>
        /// <param name="MaxAdcCount"></param>
        /// <param name="AdcRefVolt"></param>
        /// <returns></returns>
        public static CircuitAnalogType CreateVoltage(string Key,
                                         byte DeviceKey,
                                         byte ControlId,
                                         double Gain,
                                         double MaxAdcCount,
                                         double AdcRefVolt)
        {
            return new CircuitAnalogType(Key, DeviceKey, ControlId, SenderType.Voltage, Gain, MaxAdcCount, AdcRefVolt);
        }

        /// <summary>
        /// Creates a current input type.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DeviceKey"></param>
        /// <param name="ControlId"></param>
        /// <param name="Gain"></param>
        /// <param name="MaxAdcCount"></param>
        /// <param name="AdcRefVolt"></param>
        /// <param name="Resistor"></param>
        /// <param name="External"></param>
        /// <returns></returns>
        public static CircuitAnalogType CreateCurrent(string Key,
                                         byte DeviceKey,
                                         byte ControlId,
                                         double Gain,
                                         double MaxAdcCount,
                                         double AdcRefVolt,
                                         double Resistor,
                                         bool External)
        {
            var Type = new CircuitAnalogType(Key, DeviceKey, ControlId, SenderType.Current, Gain, MaxAdcCount, AdcRefVolt);

            //Private Setters for the device
            Type._Resistor = Resistor;
            Type._External = External;

            return Type;
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Sets up the basic values for the circuit analog types.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DeviceKey"></param>
        /// <param name="ControlId"></param>
        /// <param name="Type"></param>
        /// <param name="Gain"></param>
        /// <param name="MaxAdcCount"></param>
        /// <param name="AdcRefVolt"></param>
        private CircuitAnalogType(string Key,
                                         byte DeviceKey,
                                         byte ControlId,
                                         SenderType Type,
                                         double Gain,
                                         double MaxAdcCount,
                                         double AdcRefVolt) : base(Key, DeviceKey, ControlId, Type, MaxAdcCount)
        {
            _Gain = Gain;
            _AdcRefVolt = AdcRefVolt;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the resistor.  Setting only has an effect for an external resistor.
        /// </summary>
        public double Resistance 
        { 
            get => _Resistor;
            set
            {
                // An internal resistor is fixed, so writes to it are ignored.
                if (_External == true)
                    _Resistor = value;
            }
        }
        #endregion
        #region Overridden Abstract Methods
        /// <summary>
        /// Reverses the steps of CalculateAdc in the opposite order.
        /// </summary>
        public override double CalculateValue(double Adc)
        {
            var VoltAtPin = GetVoltAtPinFromAdc(Adc);
            var VoltAtGain = GetVoltAtGainFromMicro(VoltAtPin);

            if (_Type == SenderType.Resistance)
            {
                var CircRes = GetCircuitRes(VoltAtGain);
                return GetSensorRes(CircRes);
            }
            else if (_Type == SenderType.Current)
            {
                return GetCurFromVolt(VoltAtGain);
            }
            else
            {
                return VoltAtGain;
            }
        }

        public override double CalculateAdc(double value)
        {
            double VoltAtPin;

            if (_Type == SenderType.Resistance)
            {
                VoltAtPin = GetVoltAtPinFromResistance(value);

            }
            else if (_Type == SenderType.Current)
            {
                VoltAtPin = GetVoltAtPinFromCurrent(value);

            }
            else
            {
                VoltAtPin = GetVoltAtMicro(value);
            }

            return ConvertToAdc(VoltAtPin);
        }
        #endregion

        #region Private Member Functions
        private double GetVoltAtPinFromResistance(double Resistance)
        {
            var LoadedRes = LoadedResistance(Resistance);
            var Voltage = VoltsFromResistance(LoadedRes);
            return GetVoltAtMicro(Voltage);
        }

        private double GetVoltAtPinFromCurrent(double Current)
        {
            var VoltGain = GetVoltAtGainFromCurrent(Current);
            return GetVoltAtMicro(VoltGain);
        }

        private double GetVoltAtGainFromCurrent(double Current)
        {
            //(mA->A) * Ohms = Volts
            return Current / 1000 * _Resistor;
        }

        private double GetVoltAtMicro(double val)
        {
            return val * _Gain;
        }

        private double LoadedResistance(double Resistance)
        {
            // Parallel combination with the shunt. Example: 100 ohms with a 100 ohm shunt gives
            // 50.
            return _GainLoad == null ? Resistance : 1 / (1 / Resistance + 1 / (double)_GainLoad);
        }

        private double VoltsFromResistance(double Resistance)
        {
            // Divider output. Example: a 100 ohm sensor with a 100 ohm pullup at 5 V gives 2.5 V.
            return Resistance / (Resistance + _PullupResistance) * _SourceVoltage;
        }

        private double ConvertToAdc(double VoltAtPin)
        {
            // Example: 1.25 V against a 2.5 V reference with a 4096 count maximum gives 2048.
            return VoltAtPin / _AdcRefVolt * _MaxAdcCount;
        }

        private double GetVoltAtPinFromAdc(double Adc)
        {
            return Adc / _MaxAdcCount * _AdcRefVolt;
        }

        private double GetVoltAtGainFromMicro(double MicroVolt)
        {
            return MicroVolt / _Gain;
        }

        private double GetCircuitRes(double GainVolt)
        {
            // Inverse of the divider. A GainVolt equal to the source voltage divides by zero.
            return GainVolt * _PullupResistance / (_SourceVoltage - GainVolt);
        }

        private double GetSensorRes(double ActualRes)
        {
            // Removes the parallel shunt. Example: 50 ohms with a 100 ohm shunt gives 100.
            return _GainLoad == null ? ActualRes : ActualRes / (1 - ActualRes / (double)_GainLoad);
        }

        private double GetCurFromVolt(double VoltAtGain)
        {
            //Volts / Ohms = A, A * 1000 = mA
            return VoltAtGain / _Resistor * 1000;
        }
        #endregion
    }
}
