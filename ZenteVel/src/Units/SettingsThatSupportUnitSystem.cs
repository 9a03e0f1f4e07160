using System.Collections.Generic;
using System.Xml.Serialization;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.Units
{
    /// <summary>
    /// Provides a listing of all settings that support the unit system.
    /// </summary>
    public class SettingsThatSupportUnitSystem : IVisitConfigHost
    {
        private List<IActChangeUnitSystem> _Settings;

        /// <summary>
        /// Gets the list of settings that support the unit system.
        /// </summary>
        public List<IActChangeUnitSystem> Settings
        {
            get { return _Settings; }
        }

        /// <summary>
        /// Visit Started required implementation by <see cref="IVisitConfigHost"/>.
        /// </summary>
        /// <param name="Host">The host data.</param>
        /// <param name="ConfigInfo">The config data.</param>
        public void VistedStarted(IConfigUiHost Host, ConfigXmlInfo ConfigInfo)
        {
            // The list is rebuilt on every visit, and Settings is null until a visit has started.
            _Settings = new List<IActChangeUnitSystem>();
        }

        /// <summary>
        /// Group started required implementation by <see cref="IVisitConfigHost"/>.
        /// </summary>
        /// <param name="Item">The group member.</param>
        public void GroupStarted(ConfigUiItem Item)
        {
        }

        /// <summary>
        /// Visit required implementation by <see cref="IVisitConfigHost"/>.
        /// </summary>
        /// <param name="Item">The config item.</param>
        public void Visit(ConfigUiItem Item)
        {
            //We do not alert the Unit Coordinator because its only purpose is to change the singleton Units itself.
            if (Item is IActChangeUnitSystem && !(Item is UnitCoordinator))
            {
                _Settings.Add(Item as IActChangeUnitSystem);
            }
        }

        /// <summary>
        /// Group ended required implementation by <see cref="IVisitConfigHost"/>.
        /// </summary>
        /// <param name="Item">The group member.</param>
        public void GroupEnded(ConfigUiItem Item)
        {
        }

        /// <summary>
        /// Visit ended required implementation by <see cref="IVisitConfigHost"/>.
        /// </summary>
        public void VisitEnded()
        {
        }
    }
}
