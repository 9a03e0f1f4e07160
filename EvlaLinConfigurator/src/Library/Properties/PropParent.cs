/*
 * Wraps a PropSettings instance and exposes it read-only; PropConverter reads the search contents
 * through it.
 */
namespace EvlaLinConfigurator.Library.Properties
{
    public class PropParent
    {
        private PropSettings _propSettings;
        public PropParent(PropSettings PropSetInstance)
        {
            _propSettings = PropSetInstance;
        }
        public PropSettings ConfiguratorProperties
        {
            get
            {
                return _propSettings;
            }
        }
    }
}
