/*
 * Builds a DfuSe image with TestDfu and checks that DfuFile reads its suffix ids, its version and
 * both image elements.
 */
using System.IO;
using Xunit;
using ZenteVel.DFU;

namespace EvlaLinConfigurator.Tests.ZenteVel
{
    public class DfuFileTests
    {
        /// <summary>
        /// A DfuSe file with one target of two image elements: DfuFile reads them both and the
        /// suffix's ids and version.
        /// </summary>
        [Fact]
        public void ReadsSuffixAndImageElements()
        {
            var first = new DfuImageElement(0x08000000, 3, new byte[] { 1, 2, 3 });
            var second = new DfuImageElement(0x08004000, 2, new byte[] { 4, 5 });
            using (var dfu = new DfuFile(new MemoryStream(TestDfu.Bytes(0x1234, 0x00AB, first, second))))
            {
                dfu.Init();
                Assert.True(dfu.IsDfuFileValid());
                // With a vendor id argument, the check also compares the suffix vendor, 0x1234
                // here.
                Assert.True(dfu.IsDfuFileValid(0x1234));
                Assert.False(dfu.IsDfuFileValid(0x1235));
                Assert.Equal(0x00AB, dfu.PID);
                // TestDfu writes bcdDevice 0x0100, which reads back as 1.00.
                Assert.Equal("1.00", dfu.Version.ToString());
                Assert.Equal(2, dfu.ImageElements.Count);
                Assert.Equal(0x08004000, dfu.ImageElements[1].Address);
                Assert.Equal(new byte[] { 1, 2, 3 }, dfu.ImageElements[0].Data);
                // Each element's data comes back with the length its size field gives.
                Assert.Equal(new byte[] { 4, 5 }, dfu.ImageElements[1].Data);
            }
        }
    }
}
