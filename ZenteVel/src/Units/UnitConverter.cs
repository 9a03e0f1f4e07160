using System;

namespace ZenteVel.Units
{
    /// <summary>
    /// Internal version of units based converter for use in the RCL common library.
    /// </summary>
    public static class UnitConverter
    {
        //C/F; kPa/PSI; m/ft; Delta C/Delta F
        private static string[,] _UsMetricConvert = new string[,] { { "C", "F" }, { "kPa", "PSI" }, { "m", "ft" }, { "Delta C", "Delta F" } };
        private static IUnitSource _UnitSource;

        /// <summary>
        /// Initializes the UnitConverter for use by the RCL.
        /// </summary>
        /// <param name="UnitSource">The class that references units in an application somewhere.  This must be initialized somewhere in the application.</param>
        public static void Init(IUnitSource UnitSource)
        {
            _UnitSource = UnitSource;
        }

        /// <summary>
        /// Converts from one unit type to another.
        /// </summary>
        /// <param name="ValToConvert">The value that represents units to convert.</param>
        /// <param name="UnitFrom">The unit to convert from.</param>
        /// <param name="UnitTo">The unit to convert to.</param>
        /// <param name="Output">The converted output of the converted unit.</param>
        /// <returns>A boolean value representing if the conversion was successfull.</returns>
        public static bool ConvertUnits(double ValToConvert, string UnitFrom, string UnitTo, out double Output)
        {
            //We don't need to do anything if we are attempting to convert the same units.
            if (UnitFrom == UnitTo)
            {
                Output = ValToConvert;
                return true;
            }

            if (_UnitSource == null)
            {
                throw new InvalidOperationException("IUnitSource cannot be null. Was Init called?");
            }

            // Different units need Init to have been called first, or this throws
            // InvalidOperationException.
            return _UnitSource.ConvertUnits(ValToConvert, UnitFrom, UnitTo, out Output);
        }

        /// <summary>
        /// Determine if the unit string matches the US units.
        /// </summary>
        /// <param name="Units">The untrusted string to check.</param>
        /// <returns>A bool indicating if the string matched one of the US units.</returns>
        public static bool IsUs(string Units)
        {
            for (int i = 0; i < _UsMetricConvert.GetLength(0); i++)
                if (Units == _UsMetricConvert[i, 1])
                    return true;
            return false;
        }

        /// <summary>
        /// Determine if the unit string matches the Metric units.
        /// </summary>
        /// <param name="Units">The untrusted string to check.</param>
        /// <returns>A bool indicating if the string matched one of the Metric units.</returns>

        public static bool IsMetric(string Units)
        {
            for (int i = 0; i < _UsMetricConvert.GetLength(0); i++)
                if (Units == _UsMetricConvert[i, 0])
                    return true;
            return false;
        }

        /// <summary>
        /// Gets the US unit if one is available.
        /// </summary>
        /// <param name="Units">The untrusted unit provided that should map to a US unit.</param>
        /// <remarks>Unhandled units will return the original unit.</remarks>
        public static string GetUsEquivalent(string Units)
        {
            // A unit already in the target system is returned unchanged; an unknown unit passes
            // through as well.
            if (IsUs(Units)) return Units;

            for (int i = 0; i < _UsMetricConvert.GetLength(0); i++)
                if (Units == _UsMetricConvert[i, 0])
                    return _UsMetricConvert[i, 1];

            return Units;
        }

        /// <summary>
        /// Gets the Metric unit if one is available.
        /// </summary>
        /// <param name="Units">The untrusted unit provided that should map to a Metric unit.</param>
        /// <remarks>Unhandled units will return the original unit.</remarks>
        public static string GetMetricEquivalent(string Units)
        {
            if (IsMetric(Units)) return Units;

            for (int i = 0; i < _UsMetricConvert.GetLength(0); i++)
                if (Units == _UsMetricConvert[i, 1])
                    return _UsMetricConvert[i, 0];

            return Units;
        }

        /// <summary>
        /// Gets the unit equivilent based on the unit system provided.
        /// </summary>
        /// <param name="System">The unit system to use.</param>
        /// <param name="CurrentUnit">The unit to check if it exists in that system.</param>
        /// <param name="DefaultUnit">The default unit to return if the Current Unit does not exist within the System.</param>
        public static string GetEquivalent(UnitSystem System, string CurrentUnit, string DefaultUnit)
        {
            //Format according to units.
            if (System == UnitSystem.Metric)
            {
                // An unknown unit such as "V" is returned unchanged, so the result may not belong
                // to the requested system.
                if(!IsMetric(CurrentUnit)) return GetMetricEquivalent(CurrentUnit);
                return CurrentUnit;
            }
            else if(System == UnitSystem.US)
            {
                if (!IsUs(CurrentUnit)) return GetUsEquivalent(CurrentUnit);
                return CurrentUnit;
            }

            //This should never happen, but if it does, return a default.
            return DefaultUnit;
        }

        /// <summary>
        /// Gets the unit equivilent based on the unit system provided.
        /// </summary>
        /// <param name="System">The unit system to use.</param>
        /// <param name="CurrentUnit">The unit to check if it exists in that system.</param>
        /// <remarks>This method will return the original unit if an equivalent could not be found.</remarks>
        public static string GetEquivalent(UnitSystem System, string CurrentUnit)
        {
            return GetEquivalent(System, CurrentUnit, CurrentUnit);            
        }
    }
}
