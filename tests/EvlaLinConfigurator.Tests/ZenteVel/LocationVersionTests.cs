/*
 * Checks parsing and comparison helpers in ZenteVel. Location.Parse must handle signs set apart by
 * spaces. FwStrParser and FwVersion are tested for formatting, ordering, equality and hashing.
 * Conversion conditions are tested between a source and a target configuration, and manifest
 * lookups across install levels.
 */
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Conversion;
using ZenteVel.Package.Manifest;
using ZenteVel.Utility;
using ZenteVel.Versioning;
using Xunit;

namespace EvlaLinConfigurator.Tests.ZenteVelTests
{
    public class LocationVersionTests
    {
        [Theory]
        [InlineData("- 38.95 - 68.13", false, -38.95, -68.13)]
        [InlineData("-38.95, -68.13", false, -38.95, -68.13)]
        [InlineData("+ 38.95 - 68.13", false, 38.95, -68.13)]
        [InlineData("95.1, 10", true, 0, 0)]
        public void LocationParsesDetachedSigns(string Text, bool IsError, double Lat, double Lon)
        {
            var Result = Location.Parse(Text);
            // The parse result is a tuple compared whole; an error result carries 0, 0 as its
            // coordinates.
            Assert.Equal((IsError, Lat, Lon), Result);
        }

        [Fact]
        public void FwVersionParsesAndOrders()
        {
            // The version is cut out of surrounding text and printed with minor and revision
            // padded to two digits; a fourth part makes the parse return null.
            Assert.Equal("12.03.04", FwStrParser.Parse("FW v12.03.04 build").ToString());
            Assert.Equal("1.02", FwStrParser.Parse("1.2-beta").ToString());
            Assert.Null(FwStrParser.Parse("1.2.3.4"));
            Assert.False(new FwVersion("1.x").IsValid);

            // A missing revision counts as 0 when ordering, and is ignored when testing equality.
            Assert.True(new FwVersion("1.02.05") > new FwVersion("1.02"));
            Assert.True(new FwVersion("1.02").IsEqual(new FwVersion("1.02.05")));
            // Equal versions hash alike, and CompareTo gives 0 in both directions.
            Assert.Contains(new FwVersion("1.02.05"), new HashSet<FwVersion> { new FwVersion("1.02") });
            Assert.Equal(0, new FwVersion("1.02").CompareTo(new FwVersion("1.02.05")));
            Assert.Equal(0, new FwVersion("1.02.05").CompareTo(new FwVersion("1.02")));
            // The major part decides first, so 2.00 beats 1.255.255.
            Assert.True(new FwVersion("2.00") > new FwVersion("1.255.255"));
            var Sorted = new List<FwVersion> { new FwVersion("3.1"), new FwVersion("1.10"), new FwVersion("1.9.1") };
            Sorted.Sort();
            // Sorting compares parts as numbers, so 1.9.1 (printed 1.09.01) comes before 1.10.
            Assert.Equal("1.09.01 1.10 3.01", string.Join(" ", Sorted));
        }

        /// <summary>
        /// Builds a configuration with a single memory-map version and the given device keys.
        /// </summary>
        private static ConfigXmlInfo Config(string Version, params string[] Devices) =>
            new ConfigXmlInfo { MemMapVersions = new List<FwVersion> { new FwVersion(Version) }, DeviceKeys = new List<string>(Devices) };

        [Fact]
        public void ConversionConditionsMatchOnlyTheMoveTheyDescribe()
        {
            var ToDevice = new DeviceCondition(new List<string> { "A", "B" }, new List<string> { "C" });
            // The source needs any one of A or B ("X", "B" matches through B), and the target
            // needs C.
            Assert.True(ToDevice.Check(Config("1.0", "X", "B"), Config("1.0", "C")));
            Assert.False(ToDevice.Check(Config("1.0", "X"), Config("1.0", "C")));
            // A to B fails because B is not in the target list.
            Assert.False(ToDevice.Check(Config("1.0", "A"), Config("1.0", "B")));

            var Targets = new List<FwVersion> { new FwVersion("2.0") };
            var AtLeast2 = new StandardCondition(Targets, ToMemMapVersionCondition.GreaterOrEqual);
            Assert.True(AtLeast2.Check(Config("1.5"), Config("2.0")));
            Assert.False(AtLeast2.Check(Config("2.0"), Config("3.0")));
            var Onto2 = new StandardCondition(Targets, ToMemMapVersionCondition.Equal);
            Assert.True(Onto2.Check(Config("1.0"), Config("2.0")));
            // NotEqual rejects a move onto the listed target version 2.0.
            Assert.False(new StandardCondition(Targets, ToMemMapVersionCondition.NotEqual).Check(Config("1.0"), Config("2.0")));
        }

        [Fact]
        public void FirmwareRulesOfAnotherLevelNeitherMatchNorFail()
        {
            var Def = new FwManifestDef();
            Def.AddInstallTip(new InstallReq(InstallType.Optional, new FwInstallCompare("EVLALIN", FwType.App, new FwVersion("0.50"))));
            // The tip is Optional and the lookup is Required, so it is skipped: no match and no
            // error.
            var Found = Def.Find(InstallType.Required, new DeviceFwSpecs("EVLALIN", FwType.App, new FwVersion("1.00")));
            Assert.False(Found.Value);
            Assert.False(Found.IsError);
        }
    }
}
