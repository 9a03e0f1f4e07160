using System;
using System.Diagnostics.CodeAnalysis;
using ZenteVel.ConfigMng;

namespace ZenteVel.ConfigSettings.Settings.Constant
{
    /// <summary>
    /// Setting whose stored bytes are fixed and always written.
    /// </summary>
    public class ConstantSetting : ConfigUiItem, ISettingInit, ISettingsGetData
    {
        private IConstantSetUtil SetSrc
        {
            get { return (IConstantSetUtil)_SetSrc; }
        }

        private byte[] CreateMask(int size)
        {
            // All bytes are 0xFF so every data byte counts as valid when written.
            byte[] returnValue = new byte[size];
            for (int i = 0; i < returnValue.Length; i++)
                returnValue[i] = 0xFF;
            return returnValue;
        }


        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
        }
 
        public bool CanWrite(bool SingleWrite)
        {
            // Always writable, whatever the RW type.
            return true;
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Memory.Mem WriteData)
        {
            byte[] data = SetSrc.GetDataToStore();

	    //This is required to support CrsSettings Built in settins (See InitDefaultSettings()
	    //The bytes we get here are typically an argument to a user define properties. 
	    //A user property is an Int type 1-4 bytes and only these bytes are used. 
	    //However, the write of those bytes fails if the bitmask is not all 1's because the data is packed with with bytes in the final
	    //aray that might belong to other user properties and zero in the bitmask says I do not want to use this byte. 
	    byte[] mask = CreateMask(data.Length);

            return new Tuple<byte[], byte[]>(data, mask);
        }
    }
}
