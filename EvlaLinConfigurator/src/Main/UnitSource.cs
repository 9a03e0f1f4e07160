using ZenteVel.Units;

namespace EvlaLinConfigurator.Main
{
    /// <summary>
    /// The program's unit conversions, handed to UnitConverter at the start: the metric and US
    /// pairs that UnitConverter lists (C/F, kPa/PSI, m/ft, Delta C/Delta F), both ways.
    /// </summary>
    public class UnitSource : IUnitSource
    {
        private const double _KpaPerPsi = 6.894757293168;
        private const double _MetresPerFoot = 0.3048;

        public bool ConvertUnits(double ValToConvert, string UnitFrom, string UnitTo, out double Output)
        {
            switch (UnitFrom + "/" + UnitTo)
            {
                case "C/F": Output = ValToConvert * 9 / 5 + 32; return true;
                case "F/C": Output = (ValToConvert - 32) * 5 / 9; return true;
                case "kPa/PSI": Output = ValToConvert / _KpaPerPsi; return true;
                case "PSI/kPa": Output = ValToConvert * _KpaPerPsi; return true;
                case "m/ft": Output = ValToConvert / _MetresPerFoot; return true;
                case "ft/m": Output = ValToConvert * _MetresPerFoot; return true;
                case "Delta C/Delta F": Output = ValToConvert * 9 / 5; return true;
                case "Delta F/Delta C": Output = ValToConvert * 5 / 9; return true;
                default: Output = ValToConvert; return false;
            }
        }
    }
}
