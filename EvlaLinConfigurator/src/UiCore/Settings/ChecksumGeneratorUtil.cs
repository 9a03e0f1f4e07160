using System;
using System.Collections.Generic;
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
    /// Reads a checksum definition from the display XML for Key at DisplayIndex. GetChecksumInfo
    /// wraps the Checksum element in a new MemMap root. Because that element already has a parent,
    /// LINQ to XML adds a copy, so the display XML stays unchanged.
    /// </summary>
    public class ChecksumGeneratorUtil : SettingsSource, IChecksumGeneratorUtil
    {
        /*********************************************************************  
         *  public ChecksumGeneratorUtil(string Key, ISettingDisplaySource DataSource)
         *  Summary: Constructor for ChecksumGeneratorUtil class.
         *  Parameters: Key: Setting Key.
         *                DataSource: Data source.
         *********************************************************************/
        public ChecksumGeneratorUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        /// <summary>
        /// Gets the checksum data mem elements.
        /// </summary>
        /// <returns>List&lt;XElement&gt;.</returns>
        private List<XElement> GetChecksumDataMemElements()
        {
            // Callers always get a list, never null. It is empty when the setting or its data is
            // missing.
            List<XElement> DataElements = new List<XElement>();

            // Retreive the Display Setting
            System.Xml.Linq.XElement DisplaySetting = this.Source.GetDisplayXml(this.Key, this.DisplayIndex);

            // Check Whether the Display Setting does not Exist..
            if (DisplaySetting == null)
            {
                return DataElements;
            }

            // Search for Data Element.
            System.Xml.Linq.XElement DataElement = DisplaySetting.Element(XName.Get("ChecksumData"));
            // An empty ChecksumData element is treated the same as a missing one.
            if (DataElement == null || !DataElement.HasElements)
            {
                // There are No Data...
                return DataElements;
            }

            // Get all the Data Element
            DataElements = new List<XElement>(DataElement.Elements());

            return DataElements;
        }

        /// <summary>
        /// Gets the checksum element.
        /// </summary>
        /// <returns>XElement.</returns>
        private XElement GetChecksumElement()
        {
            // Retreive the Display Setting
            System.Xml.Linq.XElement DisplaySetting = this.Source.GetDisplayXml(this.Key, this.DisplayIndex);

            // Check Whether the Display Setting does not Exist..
            if (DisplaySetting == null)
            {
                // A missing display setting and a missing Checksum element both come back as null,
                // so GetChecksumInfo handles them the same way.
                return null;
            }

            // Search for Data Element.
            return DisplaySetting.Element(XName.Get("Checksum"));
        }

        /// <summary>
        /// Gets information about the checksum.
        /// </summary>
        /// <returns>IMemChecksum.</returns>
        /// <exception cref="System.InvalidOperationException">Checksum Element does not exist in XML.</exception>
        public IMemChecksum GetChecksumInfo()
        {
            // Declare the Checksum Definition Element.
            System.Xml.Linq.XElement TheChecksum = this.GetChecksumElement();

            // Check whether the Checksum Element Exist..
            if (TheChecksum == null)
            {
                // A checksum generator needs a Checksum element, so its absence is an error rather
                // than a null result.
                throw new System.InvalidOperationException("Checksum Element does not exist in XML.");
            }

            // Return the Checksum.
            return new MemMapXmlSource(new XElement("MemMap", TheChecksum)).GetChecksum();

        }
    }
}
