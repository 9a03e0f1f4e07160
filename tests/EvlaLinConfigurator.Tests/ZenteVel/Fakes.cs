/*
 * Supplies in-memory replacements for the program's file and package interfaces. MemFile holds one
 * byte array: saves copy the whole stream, opens return a new stream over it, a null array means
 * no file, and path arguments are ignored. HexPackage keeps only the Intel HEX text of the data
 * dump, written by AddDataDump and parsed back by GetDataDump; its other parts throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZalnoRix.Main;
using ZenteVel;
using ZenteVel.FileAccess;
using ZenteVel.IntelHex;
using ZenteVel.Memory;

namespace EvlaLinConfigurator.Tests.ZenteVelTests
{
    /// <summary>A file held in memory, in place of the program's FileIO.</summary>
    internal class MemFile : IFileIO
    {
        public byte[] Bytes;
        public MemoryStream OpenSync() => new MemoryStream(Bytes);
        public MemoryStream OpenSync(string FilePath) => OpenSync();
        public FileIoErrorEnum SaveSync(Stream Data)
        {
            var Copy = new MemoryStream();
            // Rewinds the source first, so a stream just written is copied whole; the stream must
            // therefore be seekable.
            Data.Position = 0;
            Data.CopyTo(Copy);
            Bytes = Copy.ToArray();
            return LastError;
        }
        public FileIoErrorEnum SaveSync(string FilePath, Stream Data) => SaveSync(Data);
        public FileIoErrorEnum LastError => FileIoErrorEnum.NoError;
        /// <summary>
        /// The new file is separate and empty, so Exists is false until it is saved.
        /// </summary>
        public IFileIO New() => new MemFile();
        public bool Exists() => Bytes != null;
        public bool Exists(string FilePath) => Exists();
        public void Delete() => Bytes = null;
        public void Delete(string FilePath) => Delete();
    }

    /// <summary>
    /// A package holding only the data dump of section Mem 0 as Intel HEX, split into 32-byte
    /// records the way the program's package does.
    /// </summary>
    internal class HexPackage : IPackage
    {
        private string _Hex;
        public void LoadPackage(Stream PackageStream) => _Hex = new StreamReader(PackageStream).ReadToEnd();
        public MemoryStream GetPackage() => new MemoryStream(Encoding.UTF8.GetBytes(_Hex));
        public void AddMainSettings(MemoryStream Settings) => throw new NotSupportedException();
        public void AddPreview(MemoryStream PreviewPart) => throw new NotSupportedException();
        public void AddProperties(MemoryStream PropertiesPart) => throw new NotSupportedException();
        public void AddDataDump(Mem SettingsData)
        {
            var Data = new List<DataSegment>(SettingsData.GetSectionData());
            // The byte argument sets the record size, whereas DataAction.Write gives 24-byte
            // segments in DataSegmentTests.
            DataSegment.Cleanup(ref Data, (byte)32);
            _Hex = new hex().ConvertTo(Data);
        }
        public Mem GetDataDump()
        {
            var Dump = new Mem();
            // Reads through GetPackage, so it works after either AddDataDump or LoadPackage; if
            // neither has run, _Hex is null and encoding it throws.
            Dump.AddRange(new hex().ConvertFrom(GetPackage()));
            return Dump;
        }
    }
}
