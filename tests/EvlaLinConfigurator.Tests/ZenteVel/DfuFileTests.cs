using System.IO;
using System.Text;
using Xunit;
using ZenteVel.DFU;

namespace EvlaLinConfigurator.Tests.ZenteVel
{
    public class DfuFileTests
    {
        /// <summary>
        /// A DfuSe file with one target of two image elements; the CRC at its end is zlib's
        /// CRC-32 inverted, as DFU tools write it, for FirstByte 1.
        /// </summary>
        private static MemoryStream BuildFile(byte FirstByte)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("DfuSe")); w.Write((byte)1); w.Write(11 + 274 + 21); w.Write((byte)1);
            w.Write(Encoding.ASCII.GetBytes("Target")); w.Write((byte)0); w.Write(0); w.Write(new byte[255]); w.Write(21); w.Write(2);
            w.Write(0x08000000); w.Write(3); w.Write(new byte[] { FirstByte, 2, 3 });
            w.Write(0x08004000); w.Write(2); w.Write(new byte[] { 4, 5 });
            w.Write((ushort)0x0123); w.Write((ushort)0x00AB); w.Write((ushort)0x1234); w.Write((ushort)0x011A);
            w.Write(Encoding.ASCII.GetBytes("UFD")); w.Write((byte)16);
            w.Write(0x810240CEu);
            return ms;
        }

        [Fact]
        public void ReadsSuffixAndImageElements()
        {
            using (var dfu = new DfuFile(BuildFile(1)))
            {
                dfu.Init();
                Assert.True(dfu.IsDfuFileValid());
                Assert.True(dfu.IsDfuFileValid(0x1234));
                Assert.False(dfu.IsDfuFileValid(0x1235));
                Assert.Equal(0x00AB, dfu.PID);
                Assert.Equal("1.23", dfu.Version.ToString());
                Assert.Equal(2, dfu.ImageElements.Count);
                Assert.Equal(0x08004000, dfu.ImageElements[1].Address);
                Assert.Equal(new byte[] { 1, 2, 3 }, dfu.ImageElements[0].Data);
                Assert.Equal(new byte[] { 4, 5 }, dfu.ImageElements[1].Data);
            }
        }

        [Fact]
        public void RefusesFileWithBadCrc()
        {
            using (var dfu = new DfuFile(BuildFile(9)))
            {
                dfu.Init();
                Assert.False(dfu.IsDfuFileValid());
                Assert.False(dfu.IsDfuFileValid(0x1234));
                Assert.Empty(dfu.ImageElements);
            }
        }
    }
}
