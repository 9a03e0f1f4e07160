/*
 * Reads the display XML stored for this setting's key and current display index, and turns its
 * comma-separated "Data" attribute into a byte array for storage.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings.Constant;
using ZenteVel;



namespace EvlaLinConfigurator.UiCore.Settings
{
    public class ConstantSetUtil : SettingsSource, IConstantSetUtil
    {
        /*********************************************************************  
         *  public ConstantSetUtil(string Key, ISettingDisplaySource DataSource)
         *  Summary: Constructor for ConstantSetUtil class.
         *  Parameters: Key: Setting Key.
         *                DataSource: Data source.
         *********************************************************************/
        public ConstantSetUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        /// <summary>
        /// Gets the data in form byte [].
        /// </summary>
        /// <returns>System.Byte [].</returns>
        public byte[] GetDataToStore()
        {

            // Source, Key and DisplayIndex are the values handed to the SettingsSource base
            // constructor.
            System.Xml.Linq.XElement ConstantElement = this.Source.GetDisplayXml(this.Key, this.DisplayIndex);

            if (ConstantElement == null)
            {
                // With no display XML, a one-byte array holding zero is returned instead of an
                // empty array.
                byte[] Buffer = new byte[1];
                Buffer[0] = 0;
                return Buffer;
            }

            // Each comma-separated item becomes one byte in order; for example, "1,2,255" yields
            // {1, 2, 255}.
            System.String[] ArrayString = ConfigSource.GetAttribute(ConstantElement, "Data").Split(',');
            byte[] ArrayByte = new byte[ArrayString.Length];

            for (int i = 0; i < ArrayByte.Length; i++)
            {
                // Convert.ToByte throws on an empty or non-numeric item, or on a value outside 0
                // to 255, so one bad item aborts the whole conversion.
                ArrayByte[i] = Convert.ToByte(ArrayString[i]);
            }

            return ArrayByte;

        }
    }
}
