using System.Collections.Generic;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Units;
using ZenteVel.Utility;

namespace ZenteVel.Sender.Table
{
    /// <summary>
    /// Sender table in the rSender layout: at most 15 points, always padded out to exactly 15 rows
    /// using the last point.
    /// </summary>
    public class rSenderTable : SenderTable
    {
        public const int _MAX_TABLE_SIZE = 15;

        /// <summary>
        /// Each row holds [ADC, Y]. It is built only by Process, so BaseData, MinYVal and MaxYVal
        /// need a successful Process call first.
        /// </summary>
        private double[,] _FinalTable;
        
        public rSenderTable(SenderType SensorType,
                                  string YUnitType,
                                  string XUnit,
                                  string YUnit,
                                  double[] X,
                                  double[] Y,
                                  int NumOfValues,
                                  List<AnalogInputType> InputTypeDefs) :
            base(SensorType, YUnitType, XUnit, YUnit, X, Y, NumOfValues, InputTypeDefs)
        { }

        /// <summary>
        /// Copies the raw values, input types and key of another table. Process must still be
        /// called to build the final table.
        /// </summary>
        public rSenderTable(SenderTable Table)
            : base(Table.SensorType, Table.YUnitType, Table.XUnit, Table.YUnit, Table.XValues, Table.YValues, Table.NumOfEntries, Table.AvailableInputTypes)
        {
            this.Key = Table.Key;
        }

        public override string ObjectType => "rSender";

        /// <summary>
        /// The number of Maximum Table Entries - 15
        /// </summary>
        public override int MAX_TABLE_SIZE => _MAX_TABLE_SIZE;

        /// <summary>
        /// The array to send to the hardware.  The data holds all Y values of the final table
        /// followed by all X values (ADC) of the final table.
        /// </summary>
        public override double[] BaseData
        {
            get
            {
                /*
                 *  The rSender data format consists of: _MAX_TABLE_SIZE Y values -> _MAX_TABLE_SIZE X values (ADC)
                 *  
                 *  The entries after the last given pair are filled with the final pair.
                 */
                {
                    // Indexes 0-14 hold the Y values and indexes 15-29 hold the matching ADC
                    // values, 30 entries in all.
                    var Values = new double[ _MAX_TABLE_SIZE * 2];
                    for (var i = 0; i < _MAX_TABLE_SIZE; i++)
                    {
                        Values[i] = _FinalTable[i, 1];
                    }

                    for (var i = 0; i < _MAX_TABLE_SIZE; i++)
                    {
                        Values[i + _MAX_TABLE_SIZE] = _FinalTable[i, 0];
                    }

                    return Values;
                }
            }
        }

        /// <summary>
        /// The minimum input value
        /// </summary>
        public override double MinYVal => _FinalTable[0, 1];

        /// <summary>
        /// The Maximum input value
        /// </summary>
        public override double MaxYVal => _FinalTable[_FinalTable.GetLength(0) - 1, 1];

        /// <summary>
        /// Creates an array which can be read by the hardware
        /// </summary>
        /// <param name="YValSpecs">The specifications of the allowed Y values.</param>
        /// <returns>The error code.</returns>
        public override ValidationError Process(SenderYValSpecs YValSpecs)
        {
            var Status = base.Process(YValSpecs);
            if (Status != ValidationError.NoError)
            {
                return Status;
            }
            //Make ready to send to hardware
            //first interpolate the final Y value
            double FinalYAdc;

            // If the largest given point lies past the ADC limit, the Y at the limit is
            // interpolated so that the last row ends exactly at _MaxAdc.
            if (_GivenXAdc[_GivenXAdc.Length - 1] > _MaxAdc)
            {
                FinalYAdc = Numbers.Interpolate(_MaxAdc, _GivenXAdc, _Yentries);
            }
            else
            {
                FinalYAdc = _Yentries[_Yentries.Length - 1];
            }

            // Always 15 rows. Rows after the last point are padded below.
            _FinalTable = new double[_MAX_TABLE_SIZE, 2];
            var count = 0;

            for (; count < _GivenXAdc.Length; count++)
            {
                // Stops after 14 copied points so that row 14 is always left for the end point.
                if (count > 13)
                {
                    break;
                }

                // Points at or above the ADC limit are dropped, and the end point at _MaxAdc
                // stands in for them.
                if (_MaxAdc <= _GivenXAdc[count])
                {
                    break;
                }
                _FinalTable[count, 0] = _GivenXAdc[count];
                _FinalTable[count, 1] = _Yentries[count];
            }

            // count is at most 14 here, so this write stays inside the 15 rows. Example: 5 points
            // below the limit fill rows 0-4, the end point goes to row 5, and rows 6-14 repeat it.
            _FinalTable[count, 0] = _MaxAdc;
            _FinalTable[count, 1] = FinalYAdc;
            count++;
            for (; count < _FinalTable.GetLength(0); count++)
            {
                _FinalTable[count, 0] = _MaxAdc;
                _FinalTable[count, 1] = FinalYAdc;
            }
            return ValidationError.NoError;
        }

    }
}
