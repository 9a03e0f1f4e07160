using System;
using System.Xml.Linq;
using System.Globalization;
using ZenteVel.Memory;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigMng;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// The data handler which round the input val to an specified round interval.
    /// In the presence of equal proximity intervals, if the value is has a decimal place
    /// above 0.5 will choose the upper interval, otherwise the lower interval is returned.
    /// </summary>
    public class RoundToIntervalDataHandler : IDataHandler
    {
        #region Fields

        /// <summary>
        /// The round interval.
        /// </summary>
        private Double _RoundingInterval = 1.0;
        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="ConfigInfo">The configuration XML node.</param>
        public RoundToIntervalDataHandler(XElement ConfigInfo)
        {
            string interval = ConfigSource.GetAttribute(ConfigInfo, "Interval");
            // An empty culture name gives the invariant culture, so Interval must use "." as the
            // decimal point whatever the user's locale. A missing Interval attribute converts to
            // 0, and Process then divides by zero.
            _RoundingInterval = System.Convert.ToDouble(interval, new CultureInfo(string.Empty));
        }
        #endregion

        #region Private Members
        /// <summary>
        /// It processes the val and rounds it to the specified interval.
        /// </summary>
        /// <param name="Value">The val to be rounded.</param>
        /// <returns>The rounded double val.</returns>
        public Val Process(Val Value)
        {
            // Example: 7.3 with interval 2 gives quotient 3.65, then lower 3; the fraction 0.65 is
            // at least 0.5, so the result is 8. An exact half rounds up.
            double quotient = ValConvert.ToDouble(Value) / _RoundingInterval;
            // Floor moves toward negative infinity, so lower never sits above the quotient and
            // the fraction stays between 0 and 1 for negative inputs too.
            double lower = Math.Floor(quotient);
            double rvalue;
            if (quotient - lower < 0.5)
            {
                rvalue = lower * _RoundingInterval;
            }
            else
            {
                rvalue = (lower + 1.0) * _RoundingInterval;
            }

            return new DoubleVal ( rvalue);
        }
        #endregion

        #region IConversion Members
        /// <summary>
        /// It executes the rounding of the input val.
        /// </summary>
        /// <param name="ExternalDs">The external data segment.</param>
        /// <param name="ExternalHost">The UI host.</param>
        /// <param name="Value">The val to be rounded.</param>
        /// <returns>The rounded val.</returns>
        public Val Convert(
            Mem ExternalDs,
            IFindControl ExternalHost,
            Val Value)
        {
            return Process(Value);
        }

        /// <summary>
        /// It executes the rounding of the input val.
        /// </summary>
        /// <param name="ExternalDs">The external data segment.</param>
        /// <param name="ExternalHost">The UI host.</param>
        /// <param name="Value">The val to be rounded.</param>
        /// <returns>The rounded val.</returns>
        public Val ConvertBack(
            Mem ExternalDs,
            IFindControl ExternalHost,
            Val Value)
        {
            // Rounding goes the same way in both directions, so reading and writing snap to the
            // same grid.
            return Process(Value);
        }
        #endregion
    }
}
