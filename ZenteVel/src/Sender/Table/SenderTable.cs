using System;
using System.Collections.Generic;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Units;

namespace ZenteVel.Sender.Table
{
    //Current -> Sensor Current not circuit current
    public class SenderTable
    {
        internal const int MAX_CHARS = 7;
        //This is an absolute maximum value.
        private const double MAX_Y_VAL = 6500;
        private const int _MAX_TABLE_SIZE = 17;
        private string _Key;
        private int _sDeviceKey;
        private List<AnalogInputType> _InputTypeDefs;
        //The values to be read into this class from hardware
        private double[] _Xentries;
        protected double[] _Yentries;
        private readonly int _NumOfValues;
        private readonly SenderType _SensorType;
        private readonly string _UnitType;
        private readonly string _XUnit;
        private readonly string _YUnit;
        protected bool _ValidTable;
        private ValidationError _Error;
        private AnalogInputType _Input;
        protected double[] _GivenXAdc;
        protected double _MaxAdc;

        /// <summary>
        /// Check the value of the current sensor value.
        /// </summary>
        /// <param name="Input">The decimal value as a string.</param>
        /// <param name="Output">The value as a integer.</param>
        /// <returns>The status.</returns>
        public static ValidationError CurResistorValidate(string Input, out int Output)
        {
            // Output stays 0 on every failure path.
            Output = 0;
            if (Input == null)
            {
                Output = 0;
                return ValidationError.ResOhmsInvalidNum;

            }
            if (!Int32.TryParse(Input, out int Temp))
            {
                //Not a number
                return ValidationError.ResOhmsInvalidNum;
            }

            // Accepts whole numbers from 1 to 1000 inclusive. "0" gives ResOhmsLow, "1001" gives
            // ResOhmsHigh, and "1.5" gives ResOhmsInvalidNum.
            if (Temp > 1000)
            {
                //The valid range for is 1 - 1000
                return ValidationError.ResOhmsHigh;
            }
            if (Temp < 1)
            {
                //The valid range for is 1 - 1000
                return ValidationError.ResOhmsLow;
            }
            Output = Temp;
            return ValidationError.NoError;
        }

        /// <summary>
        /// Constructor. This is a basic sender table, so the sensor and units must be passed on the creation.
        /// </summary>
        /// <param name="SensorType">Sensor type</param>
        /// <param name="YUnitType">Temperature, Pressure, Voltage, Speed, Level, Current, Length</param>
        /// <param name="XUnit">No conversion supported. Standard units: 
        ///       For Resistance: Ohms, Voltage: V, Current: mA
        /// </param>
        /// <param name="YUnit">Standard units: Temperature: C F, Level: %, Pressure: PSI KPA, Voltage: V, Speed: RPM
        /// Length: m, ft, Current: A.</param>
        /// <param name="X">X-Values. X-values correspond with Y-Values. Index 0 of both arrays are the
        /// first values of the table. No empty spaces or they will be assumed to be zero.</param>
        /// <param name="Y">Y values of the table.</param>
        /// <param name="NumOfValues">The number of values in both X-val and Y-val arrays.</param>
        /// <param name="InputTypeDefs">The current input type definitions. The table will create it's current input type setting this
        /// when process is called.</param>
        public SenderTable(SenderType SensorType,
                            string YUnitType,
                            string XUnit,
                            string YUnit,
                            double[] X,
                            double[] Y,
                            int NumOfValues,
                            List<AnalogInputType> InputTypeDefs)
        {
            // The arrays are kept by reference. Process sorts them in place, so the caller's
            // arrays are reordered as well.
            _Xentries = X;
            _Yentries = Y;
            _NumOfValues = NumOfValues;
            _SensorType = SensorType;
            _UnitType = YUnitType;
            _XUnit = XUnit;
            _YUnit = YUnit;
            _InputTypeDefs = InputTypeDefs;
        }

        /// <summary>
        /// The object type.
        /// </summary>
        public virtual string ObjectType => "SenderTable";
        public virtual int MAX_TABLE_SIZE => _MAX_TABLE_SIZE;
        /// <summary>
        /// The sender's name.
        /// </summary>
        public string Key { get => _Key; set => _Key = value; }

        /// <summary>
        /// The key of the device the table belongs to.
        /// </summary>
        public int sDeviceKey { get => _sDeviceKey; set => _sDeviceKey = value; }
        /// <summary>
        /// Check if the table is valid.
        /// </summary>
        public bool IsValid => _ValidTable;
        /// <summary>
        /// Will reset upon process functions.
        /// </summary>
        public ValidationError Error => _Error;
        /// <summary>
        /// The Sensor type.
        /// </summary>
        public SenderType SensorType => _SensorType;
        /// <summary>
        /// Can be used to display the sensor type: "Resistance, Voltage, Current".
        /// </summary>
        public string InputTypeStr
        {
            get
            {
                switch (_SensorType)
                {
                    case SenderType.Resistance:
                        return "Resistance";
                    case SenderType.Voltage:
                        return "Voltage";
                    default:
                        return "Current";

                }
            }
        }
        /// <summary>
        /// The Units type: temperature, depth, etc.
        /// </summary>
        public string YUnitType => _UnitType;
        /// <summary>
        /// The X-Units: ohms, V, mA
        /// </summary>
        public string XUnit => _XUnit;
        /// <summary>
        /// The user-friendly units: C, F, %, PSI, kPa, V, Ohms, mA, RMP, A, ft, m
        /// </summary>
        public string YUnit => _YUnit;
        /// <summary>
        /// The X-values in the table which the Y-Values represent. Initially the X-Values contain 
        /// the values set by the user. Calling Process sorts the X-vals and the Y-vals.
        /// </summary>
        public double[] XValues => _Xentries;
        /// <summary>
        /// The Y-Values in the table.
        /// </summary>
        public double[] YValues => _Yentries;
        /// <summary>
        /// The number of entries in the table.
        /// </summary>
        public int NumOfEntries => _NumOfValues;
        /// <summary>
        /// All of the input types that are supported by the device. Setting the list keeps the
        /// current resistor value.
        /// </summary>
        public List<AnalogInputType> AvailableInputTypes
        {
            get => _InputTypeDefs;
            set
            {
                // Must run before the assignment so the resistor value is read from the old list.
                TransferResistorValue(_InputTypeDefs, value);
                _InputTypeDefs = value;
            }
        }

        /// <summary>
        /// Gets the current resistor ohms, only works if the first input type is a current CircuitAnalogType
        /// </summary>
        public int CurrentResistorOhms
        {
            get
            {
                // Only the first entry is checked. A current circuit anywhere else in the list
                // gives 0.
                if ((_InputTypeDefs[0].InputType == SenderType.Current) &&
                   (_InputTypeDefs[0] is CircuitAnalogType))
                {
                    return Convert.ToInt32((_InputTypeDefs[0] as CircuitAnalogType).Resistance);
                }
                return 0;
            }
        }

        /// <summary>
        /// The Sender's current input type. Set after calling Process.
        /// </summary>
        public AnalogInputType InputType => _Input;
        // The following are used to create data to send

        /// <summary>
        /// The array to send to the hardware.
        /// </summary>
        public virtual double[] BaseData => new double[1];
        /// <summary>
        /// The minimum input value
        /// </summary>
        public virtual double MinYVal => _Yentries[0];
        /// <summary>
        /// The Maximum input value
        /// </summary>
        public virtual double MaxYVal => _Yentries[_NumOfValues - 1];


        /// <summary>
        /// Changes the resistor value in any current circuit input types.
        /// </summary>
        /// <param name="ResistorValue"></param>
        public virtual void InsertResistorValue(int ResistorValue)
        {
            // The CircuitAnalogType setter keeps the value only for external resistors.
            foreach (var Input in _InputTypeDefs)
            {
                if ((Input.InputType == SenderType.Current) && (Input is CircuitAnalogType))
                {
                    (Input as CircuitAnalogType).Resistance = ResistorValue;
                }
            }
        }
        /// <summary>
        /// Validate the given Y values.
        /// </summary>
        /// <param name="YValSpecs">The specifications of the allowed Y values.</param>
        /// <returns>Okay if valid, anything else an error code.</returns>
        public virtual ValidationError Process(SenderYValSpecs YValSpecs)
        {
            // Cleared first so that any failed run leaves the table marked invalid.
            _ValidTable = false;
            ValidationError Status = Validate(YValSpecs);
            if (Status != ValidationError.NoError)
            {
                _Error = Status;
                return Status;
            }

            // Sorts the values in ascending order
            _GivenXAdc = new double[_NumOfValues];
            // Sorting by X with Y as the paired array keeps each pair together. It must come
            // before ValidateSorted, which compares only neighbouring values.
            Array.Sort(_Xentries, _Yentries);
            Status = ValidateSorted(ref _Xentries, ref _Yentries);

            if (Status != ValidationError.NoError)
            {
                _Error = Status;
                return Status;
            }

            //find the input type
            _Input = GetSenderInputType(_Xentries[_NumOfValues - 1]);
            // Null when no input definition matches the sensor type. The largest X, which is last
            // after the sort, drives the gain choice.
            if (_Input == null)
            {
                //occurs if trying to make a _Sensor type is not implemented for a device.
                _Error = ValidationError.TableTypeMismatch;
                return _Error;
            }

            //Calculate the ADC
            for (var count = 0; count < _NumOfValues; count++)
            {
                _GivenXAdc[count] = _Input.CalculateAdc(_Xentries[count]);
            }

            // A saturated last point clamps the upper end of the table to the input's ADC limit.
            if (_Input.IsAdcSaturated(_GivenXAdc[_NumOfValues - 1]))
            {
                _MaxAdc = _Input.MaxAdc;
            }
            else
            {
                _MaxAdc = _GivenXAdc[_NumOfValues - 1];
            }
            //Validate Adc
            Status = ValidateAdc(ref _GivenXAdc);
            // Only the two lowest points must be below the limit, so at least two usable points
            // remain. Higher points may saturate.
            if (Status != ValidationError.NoError)
            {
                _Error = Status;
                return Status;
            }

            _ValidTable = true;
            return ValidationError.NoError;
        }

        /// <summary>
        /// Checks for any basic issues with the sender. Sender Types should override this
        /// with more checks if required. All X values are required to be >= 0. Y values are
        /// required to be within the limits of the Y value specs.
        /// </summary>
        /// <returns>NoError if there were no issues, otherwise the error code.</returns>
        protected virtual ValidationError Validate(SenderYValSpecs YValSpecs)
        {
            //Checks sizes of arrays and other 1-time errors.
            // Checks if there are 2 items are the least... meaning 1 point exist.
            if ((_Xentries.Length == 0) || (_Yentries.Length == 0))
            {
                // Tested before the single-pair check so that zero-length arrays report
                // TableEmpty. This checks the array lengths, not NumOfValues.
                return ValidationError.TableEmpty;
            }
            if ((_Xentries.Length < 2) || (_Yentries.Length < 2))
            {
                return ValidationError.SinglePair;
            }

            // Check if there are any values less than 0 in the X array
            foreach (var Num in _Xentries)
            {
                if (Num < 0)
                {
                    return ValidationError.XNegative;
                }
            }

            //Check if the Y-entries are within bounds
            foreach (var Num in _Yentries)
            {
                ValidationError Status = CheckYValueUnderOver(Num, YValSpecs);
                if (Status != ValidationError.NoError)
                {
                    return Status;
                }
            }

            return ValidationError.NoError;
        }

        /// <summary>
        /// Checks a Y value against the limits of its unit type.
        /// </summary>
        /// <param name="YValue">The Y value in the table's units.</param>
        /// <param name="YValSpecs">The specifications of the allowed Y values.</param>
        /// <returns>The error code.</returns>
        private ValidationError CheckYValueUnderOver(double YValue, SenderYValSpecs YValSpecs)
        {
            // Values are compared in the spec's unit, so a table in another unit of the same type
            // is converted first.
            var Spec = YValSpecs.GetYValueSpec(_UnitType, _YUnit);
            var Value = YValue;
            if (_YUnit != Spec.Unit)
            {
                UnitConverter.ConvertUnits(YValue, _YUnit, Spec.Unit, out Value);
            }

            if (Value < Spec.Min)
            {
                return ValidationError.YUnder;
            }
            if (Value > Spec.Max)
            {
                return ValidationError.YOver;
            }
            return ValidationError.NoError;
        }

        /// <summary>
        /// Takes the current resistor value out of a sender and puts it into the new one. This should be done everytime a user
        /// swaps senders so any custom resistor values are kept.
        /// </summary>
        /// <param name="CurrentTypes">The currently active resistors defs</param>
        /// <param name="NewTypes">Any newly added resistor defs</param>
        private static void TransferResistorValue(List<AnalogInputType> CurrentTypes, List<AnalogInputType> NewTypes)
        {
            // -1 is passed on when the first entry of the old list is not a current circuit.
            var Resistor = -1.0;
            if ((CurrentTypes[0].InputType == SenderType.Current) &&
                (CurrentTypes[0] is CircuitAnalogType))
            {
                Resistor = ((CircuitAnalogType)CurrentTypes[0]).Resistance;
            }

            foreach (var Input in NewTypes)
            {
                // The setter stores the value only for external resistors.
                if (Input is CircuitAnalogType)
                {
                    ((CircuitAnalogType)Input).Resistance = Resistor;
                }
            }
        }

        /// <summary>
        /// Gets the input type for the sender based on the Max X Value.
        /// </summary>
        /// <param name="MaxXval">The sender's max value.</param>
        /// <returns>The input type that it should use.</returns>
        private AnalogInputType GetSenderInputType(double MaxXval)
        {
            // No match gives null, a single match is used as is, and more than one goes to the
            // gain picker.
            var Inputs = GetAllVariations();
            if (Inputs.Count == 0)
            {
                return null;
            }
            if (Inputs.Count == 1)
            {
                return Inputs[0];
            }

            return AnalogInputType.GetBestInputType(Inputs, MaxXval);
        }

        /// <summary>
        /// For each _Sensor type a sender possibly contains different subclasses representing different
        /// input types. Collects all input types that match the sensor type.
        /// </summary>
        /// <returns>The list of types.</returns>
        private List<AnalogInputType> GetAllVariations()
        {

            var VariedInputs = new List<AnalogInputType>();

            foreach (var val in _InputTypeDefs)
            {
                if (val.InputType == _SensorType)
                {
                    VariedInputs.Add(val);
                }
            }

            return VariedInputs;
        }

        /// <summary>
        /// Checks the sorted x-values for duplicates.
        /// </summary>
        /// <param name="xvals">Input x array converted from hardware input array</param>
        /// <param name="yvals">Input y array converted from hardware input array</param>
        /// <returns>Specific duplicate error code or noerror.</returns>
        private ValidationError ValidateSorted(ref double[] xvals, ref double[] yvals)
        {
            for (var count = 0; count < xvals.Length - 1; count++)
            {
                // Exact equality, which relies on the array being sorted so that equal values sit
                // next to each other.
                if (xvals[count] == xvals[count + 1])
                {
                    return ValidationError.DuplicateXVal;
                }
            }

            return ValidationError.NoError;
        }

        /// <summary>
        /// Checks the first two values in XvalAdc against the maximum ADC of the input type.
        /// </summary>
        /// <param name="XvalAdc">Xval converted to the Adc.  Still sorted.</param>
        /// <returns></returns>
        private ValidationError ValidateAdc(ref double[] XvalAdc)
        {
            for (var count = 0; count < 2; count++)
            {
                if (XvalAdc[count] > _Input.MaxAdc)
                {
                    return ValidationError.XvalSaturated;
                }
            }

            return ValidationError.NoError;
        }
    }
}
