/*
 * Holds one read-only list entry that pairs a SenderType value with the text shown for it. Both
 * values are fixed at construction, and SensorType exposes the stored sender type.
 */
using ZenteVel.Sender.InputType;

namespace EvlaLinConfigurator.UiCore
{
    public class SenderTypeListItem
    {
        private SenderType _SenderType;
        private string _CultureKey;

        internal SenderTypeListItem(SenderType Type, string Culture)
        {
            _SenderType = Type;
            _CultureKey = Culture;
        }

        public SenderType SensorType { get { return _SenderType; } }
        
        
        public string ItemName { get { return _CultureKey; } }
    }
    
}
