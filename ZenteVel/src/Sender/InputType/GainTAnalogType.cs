using System;

namespace ZenteVel.Sender.InputType
{
    public class GainTAnalogType : AnalogInputType
    {
        //The Gain which is the factor X-value:ADC
        private double _Gain;
        //The maximum X value (OHMS, VOLTS, mA) for Low Level mode.
        private double _MaxLowLevelXValue;

        /// <summary>
        /// The maximum low-level X value, converted by the gain, is passed to the base as the ADC limit.
        /// </summary>
        public GainTAnalogType(String Key, byte DeviceKey, byte ControlId, SenderType Type, 
            double Gain, double MaxLowLevelXValue)
            : base(Key, DeviceKey, ControlId, Type, MaxLowLevelXValue * Gain)
        {
            _Gain = Gain;
            _MaxLowLevelXValue = MaxLowLevelXValue;
        }

        public override double CalculateValue(double Adc)
        {
            return Adc / _Gain;
        }

        /// <summary>
        /// Linear conversion. Example: a value of 10 with a gain of 20 gives 200.
        /// </summary>
        public override double CalculateAdc(double value)
        {
            return value * _Gain;
        }
    }
}
