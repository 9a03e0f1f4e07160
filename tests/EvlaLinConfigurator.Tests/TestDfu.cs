/*
 * Writes a DfuSe image with BinaryWriter, which stores multi-byte values little-endian, then
 * appends a CRC-32 of all preceding bytes; File wraps the result in an initialised DfuFile with
 * ids 0483/DF11.
 */
using System.IO;
using System.Linq;
using System.Text;
using ZenteVel.DFU;

namespace EvlaLinConfigurator.Tests
{
    /// <summary>
    /// Builds DfuSe files for the tests: one target with the given elements, firmware 1.00, and the
    /// suffix CRC as DfuFile checks it.
    /// </summary>
    internal static class TestDfu
    {
        public static byte[] Bytes(ushort Vid, ushort Pid, params DfuImageElement[] Elements)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Each element adds a 4-byte address and a 4-byte size before its data.
            int targetSize = Elements.Sum(e => 8 + e.Size);
            // Image size: 11-byte prefix plus 274-byte target prefix (6+1+4+255+4+4) plus the
            // elements, without the 16-byte suffix.
            w.Write(Encoding.ASCII.GetBytes("DfuSe")); w.Write((byte)1); w.Write(11 + 274 + targetSize); w.Write((byte)1);
            w.Write(Encoding.ASCII.GetBytes("Target")); w.Write((byte)0); w.Write(0); w.Write(new byte[255]); w.Write(targetSize); w.Write(Elements.Length);
            foreach (var e in Elements) { w.Write(e.Address); w.Write(e.Size); w.Write(e.Data); }
            // bcdDevice 0x0100 gives firmware 1.00.
            w.Write((ushort)0x0100); w.Write(Pid); w.Write(Vid); w.Write((ushort)0x011A);
            w.Write(Encoding.ASCII.GetBytes("UFD")); w.Write((byte)16);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in ms.ToArray())
            {
                crc ^= b;
                // Reflected CRC-32 without a final inversion.
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            w.Write(crc);
            return ms.ToArray();
        }

        public static DfuFile File(params DfuImageElement[] Elements)
        {
            var file = new DfuFile(new MemoryStream(Bytes(0x0483, 0xDF11, Elements)));
            file.Init();
            return file;
        }
    }
}
