/*
 * Declares a host-side container that builds memory for writes, returns and accepts settings as
 * memory or Settings, visits its items and exposes the item tree.
 */
using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Management;
using ZenteVel.Setting;
using ZenteVel.Memory;
using ZenteVel.ConfigMng;

namespace ZenteVel.ConfigSettings.Management
{
	public interface ICfgUiHostCons
	{
        Mem GetInfoForWrite(Mem MemRead = null);
		Setting.Settings GetSettings();
        void Update(Mem Data);
		void Update(Setting.Settings Settings);
		void Visit(IVisitConfigHost IVisitor);
        List<ConfigUiItem> SettingsTree { get; }
	}
}
