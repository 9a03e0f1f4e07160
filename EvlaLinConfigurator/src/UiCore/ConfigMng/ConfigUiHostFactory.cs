/*
 * Creates a ConfigUiHost from a configuration looked up by key or passed in directly. Each Create
 * overload validates its input and then calls Init. Init runs two visits over the same config
 * source: one builds selection lists, which are registered globally with SelectionListGroup.Add,
 * and one builds the setting tree that initialises the host.
 */
using System;
using EvlaLinConfigurator.UiCore.ConfigMng.Abilities;
using EvlaLinConfigurator.UiCore.Culture;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.GUI;
namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public static class ConfigUiHostFactory
    {
        public static ConfigUiHost Create(string ConfigKey)
        {
            if (ConfigKey == null) { throw new ArgumentNullException("ConfigKey"); }
            ConfigSource Config = ConfigSource.GetConfig(ConfigKey);
            // An unknown key returns null instead of throwing. Only a null key throws.
            if (Config == null) {return null;}
            // No culture, no parent host and instance id NoInstanceId, which the index condition
            // treats as "no instance".
            return Init(Config, null, null, ConfigUiHost.NoInstanceId);
        }
        
        public static ConfigUiHost Create(string ConfigKey, string CultureType, IUiPrompt UiPrompt)
        {
            if (ConfigKey == null) { throw new ArgumentNullException("ConfigKey"); }
            ConfigSource Config = ConfigSource.GetConfig(ConfigKey);
            if (Config == null) {return null;}
            // The culture comes from the configuration's memory map and the culture source named
            // by CultureType, resolved through the CultureMng factory for the current culture
            // selection.
            UiCulture DefaultCulture = CreateCulture(Config, CultureType, UiPrompt);
            return Init(Config, DefaultCulture, null, ConfigUiHost.NoInstanceId);
        }
        
        /// <summary>
        /// Unlike the key-based overloads, this one takes an explicit instance id and a parent host
        /// for finding controls.
        /// </summary>
        public static ConfigUiHost Create(ConfigSource ConfigSource, UiCulture UiSrc, IFindControl AlternateSettingSource, int InstanceId)
        {
            if (ConfigSource == null) { throw new ArgumentNullException("ConfigSource"); }
            return Init(ConfigSource, UiSrc, AlternateSettingSource, InstanceId);
        }
        
        private static UiCulture CreateCulture(ConfigSource CfgSrc, string CultureType, IUiPrompt UiPrompt)
        {
            return new UiCulture(CultureMng.Get().Factory().GetCulture(CfgSrc.ConfigInfo.MemoryMap, CfgSrc.GetCultureSrc(CultureType)), UiPrompt);
        }
        
        private static ConfigUiHost Init(ConfigSource CfgSrc, UiCulture UiSrc, IFindControl ParentHost, int InstanceId)
        {
            ConfigUiHost Host = new ConfigUiHost(UiSrc, InstanceId, ParentHost);
            SelectionListBuilder SlBuilder = new SelectionListBuilder(Host);
            // The selection lists are built first. SlBuilder.Tree is null unless the visit
            // produced exactly one top-level group, and in that case nothing is registered.
            CfgSrc.Visit(SlBuilder, ConfigSource.CfgSrcStore.ListGroup);
            if (SlBuilder.Tree != null) {SelectionListGroup.Add(SlBuilder.Tree);}
            // The tree builder receives the same instance id, so index conditions inside the tree
            // can test it.
            ConfigTreeBuilder TreeBuilder = new ConfigTreeBuilder(Host, InstanceId, UiSrc);
            CfgSrc.Visit(TreeBuilder, ConfigSource.CfgSrcStore.SettingTree);
            Host.Init(TreeBuilder.Tree, CfgSrc);
            return Host;
        }
    }
}
