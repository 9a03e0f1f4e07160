/*
 * Holds one read-only list entry that pairs a y-value unit type string with the text shown for it.
 * Both values are fixed when the entry is built.
 */
namespace EvlaLinConfigurator.UiCore
{
    public class MeasureTypeListItem
    {
        private string _UnitType;
        private string _CultureKey;

        internal MeasureTypeListItem(string Type, string Culture)
        {
            _UnitType = Type;
            _CultureKey = Culture;
        }

        public string YvalUnitType { get { return _UnitType; } }
        
        
        public string ItemName { get { return _CultureKey; } }
    }
}
