using ZenteVel.Utility;

namespace ZenteVel.Sender.InputType
{
    public class LutAnalogType : AnalogInputType
    {
        //The X and Y's are simple LUT conversion values. For Example, Sender X values 0 (adc) -> 1000 (adc) and
        // Sender Y values: 0 (mA) -> 20 (mA).  Uses linear interp. to convert between values.
        private double[] _LutX;
        private double[] _LutY;

        public LutAnalogType(string Key,
                             byte DeviceKey,
                             byte ControlId,
                             SenderType Type,
                             double MaxAdcCount, double[] LutX, double[] LutY) //Converts From ADC->_Sensor type(eg Voltage).
                : base(Key, DeviceKey, ControlId, Type, MaxAdcCount)
        {
            this._LutX = LutX;
            this._LutY = LutY;
        }

        public override double CalculateValue(double Adc)
        {
            return Numbers.Interpolate(Adc, _LutX, _LutY);
        }

        public override double CalculateAdc(double value)
        {
            //Values beyond the last LUT entry are extrapolated from the last two entries.
            if (value > _LutY[_LutY.Length - 1])
            {
                // Extends the line through the last two LUT points. Example: points (900, 18) and
                // (1000, 20) with a value of 22 give 1100.
                return Extrapolate(_LutY[(_LutX.Length) - 1] - _LutY[(_LutX.Length) - 2], _LutX[(_LutX.Length) - 1] - _LutX[(_LutX.Length) - 2], _LutY[_LutY.Length - 1], _LutX[_LutX.Length - 1], value);
            }
            else
            {
                return Numbers.Interpolate(value, _LutY, _LutX);
            }
        }

        public static double Extrapolate(double XDiff, double YDiff, double FinalXValue, double FinalYValue, double XValOfDesiredYVal)
        {
            // Adds the slope times the distance past the final point to the final value.
            return FinalYValue + (YDiff / XDiff) * (XValOfDesiredYVal - FinalXValue);
        }
    }
}
