/*
 * Writes a memory dump into an Open Packaging Conventions package and reads it back. Create adds a
 * master XML part linked from the package root by a dump relationship. It then adds one Intel HEX
 * part per memory section, linked from the master by a relationship whose Id equals the section's
 * file name and listed in the master as a Section element. ExtractMem walks the same chain: root
 * relationship to the master, each Section's File Id to the master relationship with that Id, and
 * decodes each HEX part into the Mem under its type and section number.
 */
using EvlaLinConfigurator.Library.Export;
using ZalnoRix.Main;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.IntelHex;
using ZenteVel.Logging;
using ZenteVel.Memory;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.IO.Packaging;
using System.Text;
using System.Xml.Linq;

namespace EvlaLinConfigurator.Library.IO
{
    public class DataDumpPart
    {
        public const String FILE_MEMDUMPMASTER_PART_NAME = @"/MemDump/MemDumpMaster.xml";
        private const String XML_MIME = @"text/xml";
        private const String INTEL_HEX_MIME = @"application/octet-stream";
        /// <summary>
        /// Used both for the root-to-master relationship and for the master-to-section
        /// relationships; ExtractMem filters by this type at both levels.
        /// </summary>
        private const String PACKAGE_DATA_DUMP_REL = @"http://schemas.pririlio.ca/controllerFirmware/2019/memdump"; //relationship between firmware and memory dump part
        public void Create(Package Pack, Mem DataDump)
        {
            // master file content
            XElement MasterSectionList = new XElement("Sections");

            // create relationship file
            PackagePart StreamPart = Pack.CreatePart(new Uri(FILE_MEMDUMPMASTER_PART_NAME, UriKind.Relative), XML_MIME, CompressionOption.Normal);
            Pack.CreateRelationship(StreamPart.Uri, TargetMode.Internal, PACKAGE_DATA_DUMP_REL);

            // bundle each sector
            foreach(MemSection Sec in DataDump.Sections)
            {
                // create section file
                String SectionName = Sec.MemoryType.ToString() + "_" + Sec.MemorySection.ToString(CultureInfo.InvariantCulture) + ".hex";

                // add it to master
                XElement Section = new XElement("Section",
                                    new XAttribute("Type", Sec.MemoryType.ToString()),
                                    new XAttribute("Id", Sec.MemorySection.ToString(CultureInfo.InvariantCulture)),
                                    new XElement("File", new XAttribute("Id", SectionName)));
                // For a Mem section numbered 3 this adds <Section Type="Mem" Id="3"><File
                // Id="Mem_3.hex"/></Section>, and its part becomes /MemDump/Mem_3.hex.
                MasterSectionList.Add(Section);

                // create part for section
                PackagePart SectionPart = Pack.CreatePart(new Uri(@"/MemDump/" + SectionName, UriKind.Relative), INTEL_HEX_MIME, CompressionOption.Normal);
                // The relationship Id is the file name, which ExtractMem matches against the File
                // Id stored in the master.
                StreamPart.CreateRelationship(SectionPart.Uri, TargetMode.Internal, PACKAGE_DATA_DUMP_REL, SectionName);

                // generate data (filling empty space)
                List<DataSegment> SectionData = new List<DataSegment>(Sec.Data);
                // Sec.Data is copied into a new list first, so Cleanup, which takes the list by
                // ref, works on that copy rather than on the section's own list.
                DataSegment.Cleanup(ref SectionData, (byte)32);

                // to intel string
                String Ihex = new hex().ConvertTo(SectionData);
                // UTF-8 without a byte order mark, so the part holds only the HEX text.
                using (MemoryStream s = new MemoryStream(new UTF8Encoding(false).GetBytes(Ihex)))
                {

                    s.Position = 0;
                    s.CopyTo(SectionPart.GetStream());
                }

            }

            // write data dump master
            using(MemoryStream s = new MemoryStream())
            {
                // The master is written last, once the loop has added every Section element.
                XDocument MasterSectionHandle = new XDocument(MasterSectionList);
                MasterSectionHandle.Save(s);
                s.Position = 0;
                s.CopyTo(StreamPart.GetStream());
            }

        }

        /// <summary>
        /// Extracts the memory dump
        /// </summary>
        /// <param name="Pack">Package information.</param>
        /// <returns>Memory dump</returns>
        public Mem ExtractMem(Package Pack)
        {
            Mem DataDump = new Mem();
            // get master file
            XElement MasterSectionList = null;
            PackagePart StreamPart = null;//dump data
            // Only the first dump relationship is used; with none, the master stays null and an
            // empty Mem is returned.
            foreach(PackageRelationship Rel in Pack.GetRelationshipsByType(PACKAGE_DATA_DUMP_REL))
            {
                StreamPart = Pack.GetPart(Rel.TargetUri);
                if(StreamPart == null)
                {
                    // no data dumps
                    break;
                }
                MasterSectionList = XElement.Load(StreamPart.GetStream(FileMode.Open));
                break;
            }
            if(MasterSectionList != null)
            {
                List<XElement> SecList= new List<XElement>(MasterSectionList.Elements());
                foreach (XElement Section in SecList)
                {
                    // decode section
                    EMemType Type = ParseMemType(Section.Attribute("Type").Value);
                    // Type and Id reverse the ToString calls in Create; an unknown Type makes
                    // ParseMemType throw, which ends the extraction.
                    Int32 Record = Convert.ToInt32(Section.Attribute("Id").Value);
                    String FileRecord = Section.Element("File").Attribute("Id").Value;
                    PackagePart Part = null;

                    // find file
                    foreach(PackageRelationship Rel in StreamPart.GetRelationshipsByType(PACKAGE_DATA_DUMP_REL))
                    {
                        // Matches the relationship Id that Create set to the section file name.
                        if(Rel.Id == FileRecord)
                        {
                            Part = Pack.GetPart(Rel.TargetUri);
                            break;
                        }
                    }

                    // get data
                    List<DataSegment> Data = new hex().ConvertFrom(Part.GetStream());

                    DataDump.AddRange(Data, Type, Record);
                }
            }
            return DataDump;
        }

        /// <summary>
        /// Maps the three names written by MemoryType.ToString back to EMemType; any other name
        /// throws ArgumentException.
        /// </summary>
        private EMemType ParseMemType(string Type)
        {
            switch(Type)
            {
                case "Mem":
                    return EMemType.Mem;
                case "Keyval":
                    return EMemType.Keyval;
                case "TestCmd":
                    return EMemType.TestCmd;
                default:
                    throw new ArgumentException("Type is not valid.");
            }
        }
    }
}
