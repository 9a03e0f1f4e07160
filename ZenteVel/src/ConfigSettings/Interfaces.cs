/*
 * Declares the contracts a setting item can implement and the enums they share. These cover
 * initialisation from a host, parent and data source; exposing children and display flags;
 * producing bytes for a device write; filling a settings dictionary; and updating from stored
 * settings or raw bytes. They also include the action and value interfaces that StandardActs casts
 * items to, with PropertyId naming the properties those value interfaces exchange.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Units;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;


namespace ZenteVel.ConfigSettings
{
    public interface ISettingInit
    {
        void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource);
    }

    public interface ISettingSourceCommon
    {
        IDataHandler GetDataHandler();
        bool GetCanStore();
        bool GetVisibility();
        RWType GetRwType();

        void UpdateDisplayIndex(string Index);
    }

    public interface ISettingsChildren
    {
        List<ConfigUiItem> GetChildren();
        SettingsGroupDisplay GetDisplayFlags();
    }

    public interface ISettingsGetData
    {
        bool CanWrite(bool SingleWrite);
        /// <summary>
        /// Item1 holds the data and Item2 a per-byte mask. SettingLocation returns a null mask,
        /// while Type3List sets 0xFF only on the bytes it fills.
        /// </summary>
        Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData);
    }	

	public enum RWType
	{
		ReadWrite,
		ReadOnly,
		WriteOnly,
		SingleWrite,
		ReadOnlySingleWrite,
        Internal,
	}

    /// <summary>
    /// Values are powers of two so several can be combined. For example, DoNotShowChildren |
    /// DisableToc equals 9.
    /// </summary>
    [Flags]
    public enum SettingsGroupDisplay
    {
        None=0,
        DoNotShowChildren=1,
        DoNotShowSetting=2,
        ChildrenShowDefaultOnly=4,
        DisableToc=8,
        ExcludeChildrenOnIndex=16,
        kDisplayHeader=32
    }
}

namespace ZenteVel.ConfigSettings
{
	public interface ISettingsGetDictionary
	{
		void GetSettingsDictionary(ISettingsPopulate Populator);
	}
	
	public interface ISettingsUpdate
	{
		/// <summary>
		/// One overload takes parsed key/value data plus the full settings; the other takes raw
		/// device bytes.
		/// </summary>
		void Update(SetInfo Data, Setting.Settings FullSettingsData);
        bool CanDoDeviceUpdate();
        void Update(byte[] Data);
    }
}

namespace ZenteVel.ConfigSettings.Action
{
	public enum SettingVisibility
	{
		Visible,
		Hidden
	}
	
	/// <summary>
	/// Object Invokes Change Rw Type
	/// </summary>
	public interface IActChangeRwType
	{
		bool ChangeRwType(RWType NewType);
	}
	
	/// <summary>
	/// Object Invokes Change Internal Unit System
	/// </summary>
	public interface IActChangeUnitSystem
	{
		/// <summary>
		/// StandardActs calls the internal form with DoConvert false and the user form with true.
		/// </summary>
		bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert);
		bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert);
	}
	
	/// <summary>
	/// Object Invokes Change Visibility
	/// </summary>
	public interface IActChangeVisibility
	{
		bool ChangeVisibility(SettingVisibility Vis);
	}
	
	/// <summary>
	/// Object Invokes Set Value
	/// </summary>
	public interface ISetVal
	{
		/// <summary>
		/// StandardActs passes null as the value for command properties such as
		/// Command_Standard_Disable.
		/// </summary>
		bool SetVal(ZenteVel.ConfigSettings.Evaluation.PropertyId prop, ZenteVel.DataHandlers.Val value);
	}
}
namespace ZenteVel.ConfigSettings.Evaluation
{
    public interface IEmptyAction
    {
        bool EmptyAction(String Key);
    }
    
    public enum PropertyId
    {
        // Standard Properties get lower numbers than Custom Properties so Standard Will sort first.
        None=0,
        /// <summary>
        /// Values are grouped in ranges: standard properties below 100, sender at 100, list at 200,
        /// time at 1020, and commands from 10000.
        /// </summary>
        Standard_Visibility = 10,
        Standard_Value = 11,
        Standard_IsDefaulted = 12,
        Standard_IsDisabled = 13,
        Standard_IsOemMode=20,
        Standard_ActivePermissionCodes=22,
        Standard_ThemeId=24,

        Sender_YUnitType = 100,
        Sender_Name = 101,

        SettingList_ModifyList = 200,

        Time_DateTime=1020,

        Command_Standard_Disable=10000,
        Command_Standard_Notify=10010
    }

    /// <summary>
    /// SettingLocation answers only Standard_Visibility and returns null for every other property.
    /// </summary>
    public interface IGetVal
    {
        Val GetVal(PropertyId Property);
    }
}
