using System;
using System.Xml;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.Memory.Checksum;
using ZenteVel.Memory.Setting;
using ZenteVel;
using ZenteVel.Memory;

namespace EvlaLinConfigurator.UiCore.Settings
{
    /// <summary>
    /// Class VerifyChecksumUtil.
    /// </summary>
    public class VerifyChecksumUtil : SettingsSource, IVerifyChecksumUtil
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyChecksumUtil" /> class.
        /// </summary>
        /// <param name="Key">The key.</param>
        /// <param name="DataSource">The data source.</param>
        public VerifyChecksumUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }



        /// <summary>
        /// Gets the key of the checksum generator setting.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetChecksumGeneratorKey()
        {
            System.Xml.Linq.XElement DisplaySetting = this.Source.GetDisplayXml(this.Key, this.DisplayIndex);

            // Check Whether the Display Setting does not Exist..
            if (DisplaySetting == null)
            {
                // A missing display setting returns null, so callers must handle a null key.
                return null;
            }

            // This is the key of the setting that generates the checksum this setting verifies. It
            // is returned exactly as written in the XML.
            return ConfigSource.GetAttribute(DisplaySetting, "GenerateChecksumKey");
        }

    }



}
