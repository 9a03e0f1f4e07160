/*
 * Offers a command that loads factory defaults onto the device linked to an entity view, by
 * calling ConfiguratorTasks with the host's config info and the linked device id. The command is
 * built with the view's current device availability, and after that it follows the view's
 * LinkAvailability events.
 */
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.Main;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.GUI;
using LinkAvailabilityEventArgs = EvlaLinConfigurator.GUI.Manager.EntityView.LinkAvailabilityEventArgs;

namespace EvlaLinConfigurator.UiCore
{
    public class LoadFactoryDefaults : ConfigUiItem
    {
        private EntityView _EntityView;
        private readonly Command _CStoreFactoryDefaults;

        public LoadFactoryDefaults(EntityView View, ConfigUiItem Parent)
        {
            _EntityView = View;
            _CStoreFactoryDefaults = new Command(CmdStoreFactoryDefaults, _EntityView.IsDeviceAvailable);
            // Init gets a null data source, since this item reads no settings of its own.
            base.Init(View.Host, Parent, null);
            View.LinkAvailability += LinkAvailabilityHandler;
        }

        public Command CStoreFactoryDefaults
        {
            get { return _CStoreFactoryDefaults; }
        }

        private void CmdStoreFactoryDefaults()
        {
            ConfiguratorTasks.LoadFactoryDefaults(_EntityView.Host.ConfigInfo, _EntityView.LinkedDeviceId );
        }

        private void LinkAvailabilityHandler(object sender, LinkAvailabilityEventArgs e)
        {
            _CStoreFactoryDefaults.CanExecute = e.IsLinkAvailable;
        }
    }
}
