/*
 * Resamples a sender's calibration curve into a fixed table of 17 output values spaced evenly in
 * ADC counts, and packs that table for export. Process first lets the base class validate the
 * entries against the given Y-value specs. It then derives a start ADC and a step from the
 * inherited given ADC points and maximum, and fills the output by interpolation. MinYVal, MaxYVal,
 * YvalOutput and BaseData only read those results, so before a successful Process they report
 * zeros.
 */
using ZenteVel.Sender.InputType;

namespace ZenteVel.Sender.Table
{
	public class gSenderTable : SenderTable
	{
        /// <summary>
        /// Sets both the number of resampled points and the index at which BaseData starts its
        /// three trailing values.
        /// </summary>
        internal const int _MAX_TABLE_SIZE = 17;
        private double _MinAdc = 0.0;
        private double _AdcInc = 0.0;
        private double[] _OutputYVal = new double[_MAX_TABLE_SIZE];

        public gSenderTable(SenderType SensorType, string YUnitType, string XUnit, string YUnit, double[] X, double[] Y, int NumOfValues, System.Collections.Generic.List<AnalogInputType> InputTypeDefs)
            : base(SensorType, YUnitType, XUnit, YUnit, X, Y, NumOfValues, InputTypeDefs)
        {
        }

        public gSenderTable(SenderTable Table)
            : base(Table.SensorType, Table.YUnitType, Table.XUnit, Table.YUnit, Table.XValues, Table.YValues, Table.NumOfEntries, Table.AvailableInputTypes)
        {
        }

        public override string ObjectType
        {
            get { return "gSender"; }
        }

        public override int MAX_TABLE_SIZE
        {
            get { return _MAX_TABLE_SIZE; }
        }

        public double[] YvalOutput
        {
            get { return _OutputYVal; }
        }

        public double MinAdc
        {
            get { return _MinAdc; }
        }

        public double AdcInc
        {
            get { return _AdcInc; }
        }

        public override double[] BaseData
        {
            get
            {
                // Indexes 0 to 16 hold the output values, 17 the ADC step, 18 the start ADC and 19
                // the maximum ADC times ten.
                double[] Buffer = new double[_MAX_TABLE_SIZE + 3];
                for (int i = 0; i < YvalOutput.Length; i++)
                    Buffer[i] = YvalOutput[i];

                Buffer[_MAX_TABLE_SIZE] = AdcInc;
                Buffer[_MAX_TABLE_SIZE + 1] = MinAdc;
                Buffer[_MAX_TABLE_SIZE + 2] = _MaxAdc * 10;

                return Buffer;
            }
        }

        public override double MinYVal
        {
            get { return this._OutputYVal[0]; }
        }

        public override double MaxYVal
        {
            get { return this._OutputYVal[_MAX_TABLE_SIZE - 1]; }
        }

        public override ValidationError Process(ZenteVel.Sender.YvalSpec.SenderYValSpecs YValSpecs)
        {
            // On a validation error the earlier table, start and step are left as they were.
            ValidationError ValErrorCode = base.Process(YValSpecs);
            if (ValErrorCode != ValidationError.NoError)
                return ValErrorCode;

            this._MinAdc = this._GivenXAdc[0];
            // Dividing by 16 makes the last point land exactly on the maximum: with start 100 and
            // maximum 900 the step is 50, giving points 100, 150, up to 900.
            this._AdcInc = (this._MaxAdc - this._MinAdc) / (MAX_TABLE_SIZE - 1);

            for (int TableIndex = 0; TableIndex < MAX_TABLE_SIZE; TableIndex++)
            {
                this._OutputYVal[TableIndex] = Utility.Numbers.Interpolate(this._MinAdc + (this._AdcInc * TableIndex), this._GivenXAdc, this._Yentries);
            }

            return ValidationError.NoError;
        }
    }
}
