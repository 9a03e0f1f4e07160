/*
 * Supplies one fixed prompt that asks the user to select devices to see options.
 */
namespace EvlaLinConfigurator.GUI.Manager
{
    public class NoDevicesSelectedView
    {
        public string DisplayText
        { 
            get
            {
                return "Select one or more devices from the list below to view options.";
            }
        }
    }
}
