using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.Units;
using ZenteVel;

namespace EvlaLinConfigurator.UiCore.Settings
{
    /// <summary>
    /// Class UnitCoordinatorUtil.
    /// </summary>
    public class UnitCoordinatorUtil : SettingsSource, IUnitCoordinatorUtil
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UnitCoordinatorUtil" /> class.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="DataSource">The data source.</param>
        public UnitCoordinatorUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        /// <summary>
        /// Gets the setting keys.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> GetSettingKeys()
        {
            // Callers always get a list, never null. It is empty when there is nothing to report.
            List<string> Keys = new List<string>();

            // Retreive the Display Setting
            System.Xml.Linq.XElement DisplaySetting = this.Source.GetDisplayXml(this.Key, this.DisplayIndex);

            // Check Whether the Display Setting does not Exist..
            if (DisplaySetting == null)
            {
                return Keys;
            }

            // Find Out Whether there are Settings.
            string Settings = ConfigSource.GetAttribute(DisplaySetting, "Settings");

            // A null Settings attribute gives an empty list instead of failing in Split.
            if (Settings == null)
            {
                return Keys;
            }

            // Entries are not trimmed and empty entries are kept. For example, "A, B," gives "A",
            // " B" and "".
            Keys = new List<string>(Settings.Split(','));

            return Keys;
        }
    }



}
