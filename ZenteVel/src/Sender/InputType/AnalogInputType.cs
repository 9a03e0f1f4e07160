using System;
using System.Collections.Generic;
using ZenteVel.Sender;
using ZenteVel.Utility;

namespace ZenteVel.Sender.InputType
{
    /// <summary>
    /// Base for converting sender values (ohms, V, mA) to ADC counts and back, with an ADC
    /// saturation limit.
    /// </summary>
    public abstract class AnalogInputType
    {
        //The database key.
        protected string _Key;
        //byte is used because the device key is 1 Byte.  The device it represents controls the gain and max Adc value
        protected byte _DeviceKey;
        // The sensor type
        protected SenderType _Type;
        //The control Id of the device
        protected byte _ControlId;
        // The maximum ADC value
        protected double _MaxAdcCount;

        //Override these for CalculateValue. Convert a value in Adc to the sender value type. ADC units to Ohms.
        public abstract double CalculateValue(double Adc);

        //Override these for ConvertToAdc. Convert a value in sender value type to Adc
        public abstract double CalculateAdc(double value);

        /// <summary>
        /// Needed so the XML Serialization can deserialize the _Type easily.
        /// </summary>
        /// <param name="SenderTypeStr">String representation of the sender type derived from the xml by C#</param>
        /// <returns>The derived Sender type.</returns>
        public static SenderType ConvertStrToSenderType(string SenderTypeStr)
        {
            // Maps strings read from XML. An unknown string gives Invalid instead of throwing.
            switch (SenderTypeStr)
            {
                case "ResistanceType":
                    return SenderType.Resistance;

                case "VoltageType":
                    return SenderType.Voltage;

                case "CurrentType":
                    return SenderType.Current;

                default:
                    return SenderType.Invalid;
            }
        }

        /// <summary>
        /// Gets the best input type to use for a given input max value. This function finds the input type
        /// which optimizes resolution while preventing the ADC from saturating.
        /// </summary>
        /// <param name="choices">The input types to choose from.</param>
        /// <param name="MaxVal">The maximum input value.</param>
        /// <returns>The chosen input type.</returns>
        public static AnalogInputType GetBestInputType(List<AnalogInputType> choices, double MaxVal)
        {
            //choices will always be of length > 0 as this call is done with only valid types
            //To make this work we need to maintain an internal list that maps the index right for each
            int[] indexes = new int[choices.Count];
            // indexes records which choice each ADC value came from once the values are sorted.
            double[] output = new double[choices.Count];
            for (int i = 0; i < indexes.Length; i++)
            {
                indexes[i] = i;
            }

            //Convert the input max value for each input type to an ADC
            for (int i = 0; i < choices.Count; i++)
            {
                output[i] = choices[i].CalculateAdc(MaxVal);
            }
            // Sorts the ADC values in ascending order and reorders indexes to match.
            Array.Sort(output, indexes);

            //If the lowest ADC for the default (lowest gain) is more then saturated
            //return this one
            if (output[0] >= choices[0].MaxAdc)
            {
                return choices[indexes[0]];
            }

            //this is the first index that the ADC is not saturated
            int JustBeforeSaturatedIndex = 0;
            // Keeps the last choice at or below the limit and stops at the first one above it.
            // Example: ADCs 800, 1600 and 3200 with a limit of 2000 pick the choice that gave
            // 1600.
            for (int i = 0; i < output.Length; i++)
            {
                if (output[i] <= choices[0].MaxAdc)
                {
                    JustBeforeSaturatedIndex = indexes[i];
                }
                else
                {
                    return choices[JustBeforeSaturatedIndex];
                }
            }

            //If we get to here then all of the ADC values are less
            //then the saturation value, meaning the most gain is choosen
            return choices[JustBeforeSaturatedIndex];
        }

        /// <summary>
        /// Should not be used in production modes.  The desired way to create an input type is to to
        /// use the SenderInputList so that a new instance of a InputType cannot be created (with possibly
        /// invalid input data) when it is not in the currently supported device's input list.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="DeviceKey">The device key.</param>
        /// <param name="ControlId">The control Id.</param>
        /// <param name="Type">Resistance, Voltage or Current.</param>
        /// <param name="MaxAdcCount">Max Adc Value</param>
        public AnalogInputType(String Key, byte DeviceKey, byte ControlId, SenderType Type, double MaxAdcCount)
        {
            _Key = Key;
            _DeviceKey = DeviceKey;
            _ControlId = ControlId;
            _Type = Type;
            _MaxAdcCount = MaxAdcCount;
        }

        /// <summary>
        /// The db Key for this type
        /// </summary>
        public String Key => _Key;
        /// <summary>
        /// The device this type belongs to.
        /// </summary>
        public byte DeviceKey => _DeviceKey;
        /// <summary>
        /// The Control Id for the device
        /// </summary>
        public byte ControlId => _ControlId;
        /// <summary>
        /// Resistance, Current, Voltage
        /// </summary>
        public SenderType InputType => _Type;
        /// <summary>
        /// The Max ADC(Analog to Digital Conversion) value
        /// </summary>
        public double MaxAdc => _MaxAdcCount;

        /// <summary>
        /// Checks if the converted ADC is above the ADC limit.
        /// </summary>
        /// <param name="Adc">The ADC count - must be in ADC not microvolts or resistance.</param>
        /// <returns>If the ADC is above the maximum.</returns>
        public virtual bool IsAdcSaturated(double Adc)
        {
            // A value equal to the limit counts as not saturated.
            return Adc > _MaxAdcCount ? true : false;
        }

    }
}
