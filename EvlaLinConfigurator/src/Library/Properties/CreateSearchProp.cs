using EvlaLinConfigurator.Library.Export;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Package.Device;
using ZenteVel.Versioning;
using System.Linq;

namespace EvlaLinConfigurator.Library.Properties
{
    /// <summary>
    /// Format a info to store search properties
    /// </summary>
    public class CreateSearchProp : ExportSettingsBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CreateSearchProp()
            : base(true, 0)
        {

        }

        /// <summary>
        /// Performs when the host is being visited.
        /// </summary>
        /// <param name="Host">Host being visited.</param>
        /// <param name="ConfigInfo">Configurations information.</param>
        public override void VistedStarted(IConfigUiHost Host, ConfigXmlInfo ConfigInfo)
        {
            // Config Name:Device Name:Firmware Version
            _FinalOutput = Host.UiCulture.CultureSource.GetUserName(ConfigInfo.ConfigNameCultureKey);
            for(int i=0;i<ConfigInfo.DeviceKeys.Count;i++)
            {
                DeviceMng DeviceInfo = DeviceMng.Create(ConfigInfo.DeviceKeys[i]);
                _FinalOutput += " " + Host.UiCulture.CultureSource.GetUserName(ConfigInfo.DeviceKeys[i]) + " " + string.Join(" ", DeviceInfo.GetFirmwareVersions(ConfigInfo.MemMapVersions)) + " ";
            }
        }

        /// <summary>
        /// Adds a group line to the final output.
        /// </summary>
        /// <param name="Index">Index of the group.</param>
        /// <param name="Name">Name of the group.</param>
        /// <returns>Line to append to the final output.</returns>
        protected override string CreateGroupLine(int Index, string Name)
        {
            return " " + Name;
        }

        /// <summary>
        /// Adds a setting line to the final output.
        /// </summary>
        /// <param name="Index">Index of the setting.</param>
        /// <param name="Item">Setting to add a line for.</param>
        /// <returns>Line to append to the final output.</returns>
        protected override string CreateSettingLine(int Index, ConfigUiItem Item)
        {
            // The dynamic cast makes the DisplayString overload be chosen by the item's runtime
            // type.
            return " " + Item.UserName + " " + SettingExportString.DisplayString((dynamic)Item);
        }
    }
}
