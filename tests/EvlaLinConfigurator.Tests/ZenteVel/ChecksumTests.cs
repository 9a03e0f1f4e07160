using System;
using System.Collections.Generic;
using ZalnoRix.Main;
using ZenteVel.ConfigSettings;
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
            return Generator.GetLowLevelData(Memory()).Item1;
        }

        [Fact]
        public void EachChecksumKindCoversItsDataLocation()
        {
            // The data sums to 36: Tg gives -36 + Diff, GSC400 gives (36 ^ 255) + 1.
            Assert.Equal(new byte[] { 256 - 36 + 5 }, Generate(new TgChecksum(1, 5, ChkLoc, DataLoc)));
            Assert.Equal(new byte[] { (36 ^ 255) + 1 }, Generate(new GSC400Checksum(ChkLoc, DataLoc)));

            var Mem = Memory();
            MemChecksumHelper.GetChecksumMemData(new NoChecksum(), Mem, DataLoc);
            Assert.Equal(8, Mem.ConvertToByteArray().Length);
            MemChecksumHelper.GetChecksumMemData(new GSC400Checksum(ChkLoc, DataLoc), Mem, DataLoc);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 220 }, Mem.ConvertToByteArray());
        }
    }
}
