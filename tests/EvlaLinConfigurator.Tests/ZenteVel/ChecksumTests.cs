/*
 * Checks ChecksumGenerator and VerifyChecksum with small setting sources. Generate initialises a
 * generator with only a Source that carries the checksum description, and computes it over the
 * eight bytes 1..8, which sum to 36; the checksum lies at address 8 and the data at 0..7. The last
 * test links a VerifyChecksum to its generator through Host, whose FindControl returns the
 * generator for any key.
 */
using System;
using System.Collections.Generic;
using ZalnoRix.Main;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Memory.Setting;
using Xunit;

namespace EvlaLinConfigurator.Tests.ZenteVelTests
{
    public class ChecksumTests
    {
        /// <summary>The setting source the program hands a ChecksumGenerator.</summary>
        private class Source : ISettingSourceCommon, IChecksumGeneratorUtil
        {
            public IMemChecksum Checksum;
            public IMemChecksum GetChecksumInfo() => Checksum;
            public IDataHandler GetDataHandler() => null;
            public bool GetCanStore() => true;
            public bool GetVisibility() => true;
            public RWType GetRwType() => RWType.ReadWrite;
            public void UpdateDisplayIndex(string Index) => throw new NotSupportedException();
        }

        private static readonly List<sMem> DataLoc = new List<sMem> { new sMem { Address = 0, NumOfBytes = 8 } };
        private static readonly List<sMem> ChkLoc = new List<sMem> { new sMem { Address = 8, NumOfBytes = 1 } };

        private static Mem Memory() => new Mem(new DataSegment(0, 8, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));

        private static byte[] Generate(IMemChecksum Checksum)
        {
            var Generator = new ChecksumGenerator();
            Generator.Init(null, null, new Source { Checksum = Checksum });
            // Item1 of the result holds the checksum bytes.
            return Generator.GetLowLevelData(Memory()).Item1;
        }

        [Fact]
        public void EachChecksumKindCoversItsDataLocation()
        {
            // The data sums to 36: Tg gives -36 + Diff, GSC400 gives (36 ^ 255) + 1.
            Assert.Equal(new byte[] { 256 - 36 + 5 }, Generate(new TgChecksum(1, 5, ChkLoc, DataLoc)));
            // 36 ^ 255 = 219, and adding 1 gives 220, the two's complement of 36.
            Assert.Equal(new byte[] { (36 ^ 255) + 1 }, Generate(new GSC400Checksum(ChkLoc, DataLoc)));

            var Mem = Memory();
            MemChecksumHelper.GetChecksumMemData(new NoChecksum(), Mem, DataLoc);
            // NoChecksum adds nothing, so the eight data bytes remain.
            Assert.Equal(8, Mem.ConvertToByteArray().Length);
            MemChecksumHelper.GetChecksumMemData(new GSC400Checksum(ChkLoc, DataLoc), Mem, DataLoc);
            // The GSC400 checksum is added at address 8 as a ninth byte, 220 as computed above.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 220 }, Mem.ConvertToByteArray());
        }

        /// <summary>The setting source of a VerifyChecksum, naming its generator.</summary>
        private class VerifySource : Source, IVerifyChecksumUtil
        {
            /// <summary>
            /// Host returns its generator for every key, so this key needs no match.
            /// </summary>
            public string GetChecksumGeneratorKey() => "CHK";
        }

        /// <summary>The host a VerifyChecksum finds its generator through.</summary>
        private class Host : IConfigUiHost, IFindControl
        {
            public object Generator;
            public object FindControl(string Key) => Generator;
            public IFindControl GetIFindControl() => this;
            public global::ZenteVel.GUI.UiCulture UiCulture => null;
            public bool ChangeNotification(ConfigUiItem Item) => true;
            public void RequestStore(ConfigUiItem Item) { }
            public void Visit(IVisitConfigHost IVisitor) { }
            public bool IsAdvancedModeActive => false;
            public System.Collections.ObjectModel.ReadOnlyCollection<int> ActivePermissionCodes => null;
            public string ThemeId => null;
        }

        [Fact]
        public void AFourByteChecksumWithItsTopBitSetIsValid()
        {
            var Generator = new ChecksumGenerator();
            Generator.Init(null, null, new Source { Checksum = new TgChecksum(4, 0,
                new List<sMem> { new sMem { Address = 0, NumOfBytes = 4 } }, new List<sMem> { new sMem { Address = 4, NumOfBytes = 4 } }) });
            var Verify = new VerifyChecksum();
            Verify.Init(new Host { Generator = Generator }, null, new VerifySource());
            // The data word 1 gives the checksum 0xFFFFFFFF, stored little-endian before the data.
            Verify.Update(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1, 0, 0, 0 });
            // With Diff 0, the checksum of the data 1 is -1 as a 32-bit value, 0xFFFFFFFF, whose
            // top bit is set.
            Assert.True(Verify.IsChecksumOk);
        }
    }
}
