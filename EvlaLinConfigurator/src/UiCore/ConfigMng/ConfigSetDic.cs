/*
 * Maps each setting kind name to a ConfigSet that pairs two factories. The first builds the
 * setting object and sets its Key. The second builds that setting's companion utility from the
 * setting's Key, the display source and, for some kinds, the key source, the sender table source
 * or the UI culture. Callers look up a kind by name and run the two factories in turn, setting
 * first, because the utility factory receives the setting it describes. The IndexIfCond entry is
 * an IndexIfCond instance stored as the ConfigSet itself, not one built from two lambdas.
 */
using System;
using System.Collections.Generic;
using System.Security;
using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Constant;
using ZenteVel.ConfigSettings.Settings.Geolocation;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.ConfigSettings.Settings.TimeZone;
using ZenteVel.GUI;
using ZenteVel.Memory.Setting;
using ZenteVel.Units;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    /// <summary>
    /// Holds one shared, read-only table for the whole process, so every caller sees the same
    /// factory pairs.
    /// </summary>
    static public class ConfigSetDic
    {
        /// <summary>
        /// Looks up the factory pair for one element name, case-sensitively with the default string
        /// comparer. A name that has no entry throws KeyNotFoundException, and a null name throws
        /// ArgumentNullException.
        /// </summary>
        public static ConfigSet GetConfSetInitMethods(string SettingName)
        {
            return setDict[SettingName];
        }

        /// <summary>
        /// Keys are produced by nameof, so only the last identifier counts:
        /// nameof(ZenteVel.Units.UnitCoordinator) yields "UnitCoordinator". The indexer-style
        /// initializer overwrites a repeated key instead of throwing. Every setting factory here
        /// reads only Key and ignores Name, Element and InstId. SettingGroupUiItem and
        /// SettingLocation both get a SettingsSource utility. SetRepeatGrpUtil and SetTimeZoneUtil
        /// are the two that receive the UI culture.
        /// </summary>
        private static readonly Dictionary<string, ConfigSet> setDict = new Dictionary<string, ConfigSet>()
        {
            [nameof(SettingGroupUiItem)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingGroupUiItem() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SettingsSource(Item.Key, IDisplay)
           ),

            [nameof(SettingNumber)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingNumber() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SetNumUtility(Item.Key, IDisplay)
            ),
            
            [nameof(SettingBool)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingBool() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new BoolUtility(Item.Key, IDisplay)
            ),
            
            [nameof(SettingList)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingList() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new ListUtility(Item.Key, IDisplay, IKey)
            ),

            [nameof(SettingText)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingText() { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => TextUtility.Create(Item.Key, IDisplay)
            ),

            [nameof(SettingSender)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingSender() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SenderConfigXml(Item.Key, IDisplay, IKey, ISendTbl)
            ),
            
            [nameof(SettingRepeatGroup)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingRepeatGroup() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SetRepeatGrpUtil(Item.Key, IDisplay, Ui)
            ),
            
            [nameof(ZenteVel.Units.UnitCoordinator)] = new ConfigSet(
                (Name, Key, Element, InstId) => new ZenteVel.Units.UnitCoordinator() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new UnitCoordinatorUtil(Item.Key, IDisplay)
            ),

            [nameof(ChecksumGenerator)] = new ConfigSet(
                (Name, Key, Element, InstId) => new ZenteVel.Memory.Setting.ChecksumGenerator() { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new ChecksumGeneratorUtil(Item.Key, IDisplay)
            ),

            [nameof(VerifyChecksum)] = new ConfigSet(
                (Name, Key, Element, InstId) => new ZenteVel.Memory.Setting.VerifyChecksum() { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new VerifyChecksumUtil(Item.Key, IDisplay)
            ),

            [nameof(SettingHourMeter)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingHourMeter() { Key = Key, },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SettingHourMeterUtility(Item.Key, IDisplay)
            ),

            [nameof(GroupPickerUiItem)] = new ConfigSet(
                (Name, Key, Element, InstId) => new GroupPickerUiItem() { Key = Key,},
                (Item, IDisplay, IKey, ISendTbl, Ui) => new GroupPickerUtil(Item.Key, IDisplay)
            ),

            [nameof(ConstantSetting)] = new ConfigSet(
                (Name, Key, Element, InstId) => new ConstantSetting() { Key = Key, },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new ConstantSetUtil(Item.Key, IDisplay)
            ),

            [nameof(SettingTextVisual)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingTextVisual() { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SettingTextUtility(Item.Key, IDisplay)
            ),

            [nameof(SettingScheduler)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingScheduler { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SchedulerXmlUtil(Item.Key, IDisplay)
            ),

            [nameof(IndexIfCond)] = new IndexIfCond(),

            [nameof(SettingTimeZone)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingTimeZone() { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SetTimeZoneUtil(Item.Key, IDisplay, Ui)
            ),

            [nameof(SettingLocation)] = new ConfigSet(
                (Name, Key, Element, InstId) => new SettingLocation() { Key = Key },
                (Item, IDisplay, IKey, ISendTbl, Ui) => new SettingsSource(Item.Key, IDisplay)
            ),
        };

    }
}
