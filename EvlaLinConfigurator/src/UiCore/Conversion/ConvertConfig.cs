using System;
using System.Collections.Generic;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.Conversion;
using ZenteVel.Setting;
using ZenteVel.Logging;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Package.Conversion;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigSettings.Action;

namespace EvlaLinConfigurator.UiCore.Conversion
{
    /// <summary>
    /// class that is used to get necessary conversion info and applies it to the passed configuration.
    /// </summary>
    public static class ConvertConfig
    {
        /// <summary>
        /// Converts a passed host and Pririlio configuration to the newMMHost
        /// </summary>
        /// <param name="NewHost">current configurator configuration to convert too</param>
        /// <param name="OldHost">old settings that are to be converted</param>
        public static void Apply(ConfigUiHost NewHost, ZenteVel.Setting.Settings OldHostSettings)
        {
            if (NewHost == null)
            {
                throw new ArgumentNullException(nameof(NewHost));
            }
            // Throws ArgumentNullException for null settings.
            if (OldHostSettings == null)
            {
                // this will throw the proper exception
                _ = OldHostSettings ?? throw new ArgumentNullException(nameof(OldHostSettings));
            }
            Log.Logger.LogEvent(LogEventType.Conversion, 0, "ConvertConfig>Apply entered.");

            // If the new host already supports the old memory-map versions, settings need no
            // conversion.
            if (NewHost.ConfigInfo.SupportsMemMapVersion(
                OldHostSettings.GetConfigInfo!.MemMapVersions))
            {
                Log.Logger.LogEvent(LogEventType.Conversion, 0, "ConvertConfig>Apply. Same versions. Exiting.");
                return;
            }

            //get actions converts between this config and the new config.
            //this is done up here so that we can bail early if there
            //are no conversions.
            List<ConvertMethodBase> converts = ConversionMng.GetActions(
                OldHostSettings.GetConfigInfo!,
                NewHost.ConfigInfo);

            //nothing to convert
            if (converts.Count == 0)
            {
                Log.Logger.LogEvent(LogEventType.Conversion, 0, "ConvertConfig>Apply. No conversions. Exiting.");
                return;
            }

            //We don't care if this fails.  Everything isn't supported.
            ConfigUiHost? oldHost = ConfigUiHostFactory.Create(OldHostSettings.GetConfigInfo!.Key);
            if (oldHost == null)
            {
                Log.Logger.LogEvent(LogEventType.Conversion, 0, "ConvertConfig>Apply. Settings not supported. Exiting.");
                return;
            }

            //Update the old host with the old settings
            oldHost.Update(OldHostSettings);

            //Applying Conversions, Usually, there are none
            foreach (ConvertMethodBase convert in converts)
            {
                // Values are read from the old host's controls and applied to the new host's
                // setting named by AppliedSettingKey, in data-file order.
                Val valSet = convert.GetActions(oldHost.GetIFindControl());

                Act.Process(
                    NewHost.GetIFindControl().FindControl(convert.AppliedSettingKey) as ConfigUiItem,
                    ValConvert.ToActions(valSet));
            }
            Log.Logger.LogEvent(LogEventType.Conversion, 0, "ConvertConfig>Apply. Exited.");
        }
    }
}
