using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using EvlaLinConfigurator.UiCore.Triggers;

namespace EvlaLinConfigurator.UiCore.Settings
{
    /// <summary>
    /// An implementation of the setting source which allows reading from and persisting to the setting
    /// information.
    /// </summary>
    public class SettingsSource : ISettingSourceCommon
    {
        #region fields

        /// <summary>
        /// The source of XML setting information.
        /// </summary>
        private ConfigMng.ISettingDisplaySource _ConfigSrc;
        /// <summary>
        /// The key of the setting for which to obtain the information.
        /// </summary>
        private string _Key;
        
        /// <summary>
        /// The display index value to be used to determine the display information
        /// appropriate for the setting's current state.
        /// </summary>
        private string _DisplayIndex = "0";
        #endregion

        #region constructors

        /// <summary>
        /// An overloaded constructor which accepts the required parameters.
        /// </summary>
        /// <param name="Key">The key for the setting that will be visualized.</param>
        /// <param name="ConfigSrc">The configuration source which has finding setting and storing capabilities.</param>
        public SettingsSource(string Key, ConfigMng.ISettingDisplaySource ConfigSrc)
        {
            _Key = Key;
            _ConfigSrc = ConfigSrc;
        }
        #endregion

        #region properties
        
        /// <summary>
        /// An accessor for the key of this source.
        /// </summary>
        protected string Key { get { return _Key; } }

        /// <summary>
        /// An accessor for the display index.
        /// </summary>
        protected string DisplayIndex { get { return _DisplayIndex; } }

        /// <summary>
        /// returns the source of this setting.
        /// </summary>
        public ConfigMng.ISettingDisplaySource Source { get { return _ConfigSrc; } }
        #endregion

        #region public methods

        /// <summary>
        /// Used to get the Disabled Val string.
        /// </summary>
        /// <returns>The String representation of the Disabled Val.</returns>
        protected string GetDisabledValStr()
        {
            // Every lookup uses the current display index, so a setting can show different rules
            // in different states; UpdateDisplayIndex must run before these getters.
            XElement Source = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
            if (Source == null)
            {
                return null;
            }
            XElement Node = Source.Element("DisabledValue");
            if (Node == null)
            {
                return null;
            }
            return ConfigSource.GetAttribute(Node, "Value");
        }

        /// <summary>
        /// Used to update the display index for the current value.
        /// </summary>
        /// <param name="Index">The display index for the updated setting val.</param>
        public void UpdateDisplayIndex(string Index)
        {
            _DisplayIndex = Index;
        }

        /// <summary>
        /// Used to Retrieve the data handler for a value to be configured.
        /// </summary>
        /// <returns>Returns the corresponding data handler for the prospective value, 
        /// if its empty, null is returned..</returns>
        public IDataHandler GetDataHandler()
        {
            XElement Source = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
            if (Source == null)
            {
                return null;
            }

            XElement dataHandlers = Source.Element("DataHandlers");
            // A missing or empty DataHandlers node returns null, and callers have to treat that as
            // no conversion.
            if (dataHandlers == null || !dataHandlers.HasElements)
            {
                return null;
            }

            return new DataHandlers.DataHandlerFactory(new List<XElement>(dataHandlers.Elements()));
        }

        /// <summary>
        /// Checks if a setting value has the ability to store its value.
        /// </summary>
        /// <returns>Returns true if the setting value can be stored, false otherwise.</returns>
        public bool GetCanStore()
        {
            // A null key or missing display XML allows storing, but display XML without a CanStore
            // attribute forbids it. Only the exact, case-sensitive "True" enables storing.
            if (_Key == null)
            {
                return true;
            }
            XElement Source = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
            if (Source == null)
            {
                return true;
            }
            string canStore = ConfigSource.GetAttribute(Source, "CanStore");
            if(canStore == null)
            {
                return false;
            }
            else if (canStore == "True")
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// checks if a setting value is visible.
        /// </summary>
        /// <returns>Returns true if visible, false otherwise.</returns>
        public bool GetVisibility()
        {
            if (_Key == null)
            {
                return true;
            }
            XElement Source = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
            if (Source == null)
            {
                return true;
            }
            // Visibility is the opposite of CanStore: it defaults to visible, and only a
            // case-insensitive "False" hides the setting.
            string visible = ConfigSource.GetAttribute(Source, "Visible");
            if (visible == null)
            {
                return true;
            }
            else if (visible.Equals("False", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method used to check a setting's read/write capabilities.
        /// </summary>
        /// <returns>Returns the settings Read/Write value.</returns>
        public RWType GetRwType()
        {
            XElement Source = _ConfigSrc.GetDisplayXml(_Key, _DisplayIndex);
            if (Source == null)
            {
                return RWType.ReadWrite;
            }
            // Both a missing display node and a missing RWType attribute fall back to ReadWrite.
            string rwType = ConfigSource.GetAttribute(Source, "RWType");
            if (rwType == null)
            {
                return RWType.ReadWrite;
            }
            return ReadWrite.StringToRwType(rwType);
        }
        #endregion
    }
}
