/*
 * Tests that a sender table written to device data by one factory reads back through a second
 * factory of the same kind. The writer and the reader are built from the same specs, unit system,
 * config and value 7. The writer needs Table set before CreateData, and the reader's CreateTable
 * takes the writer's SenderData. FactoryConfig stores a unit type as its list index and returns
 * the shared Input only for that input's device key.
 */
using System.Collections.Generic;
using System.Text;
using ZenteVel.Memory.Checksum;
using ZenteVel.Sender.Factory;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.Table;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Units;
using Xunit;

namespace EvlaLinConfigurator.Tests.ZenteVelTests
{
    public class SenderFactoryTests
    {
        /// <summary>
        /// A single shared input type, so the read table's input can be checked by reference with
        /// Assert.Same.
        /// </summary>
        private static readonly AnalogInputType Input = new GainTAnalogType("Ohms", 2, 1, SenderType.Resistance, 1, 1000);

        /// <summary>The device's sender configuration, which the program reads from its XML.</summary>
        private class FactoryConfig : ISenderFactoryConfig
        {
            private readonly List<string> _UnitTypes = new List<string> { "Temperature", "Pressure", "Level" };
            public AnalogInputType GetInputTypeForSender(byte DeviceKey) => DeviceKey == Input.DeviceKey ? Input : null;
            /// <summary>
            /// Unit types are their index in _UnitTypes: Temperature 0, Pressure 1, Level 2, and an
            /// unknown name gives -1.
            /// </summary>
            public int GetYaxisUnitTypeAsInt(string YaxisUnitType) => _UnitTypes.IndexOf(YaxisUnitType);
            public string GetYaxisUnitTypeAsKey(int YaxisUnitType) => _UnitTypes[YaxisUnitType];
        }

        [Theory]
        [InlineData("rSender")]
        [InlineData("proSender")]
        [InlineData("gSender")]
        public void TableWrittenToDeviceDataReadsBack(string Kind)
        {
            // proSender uses ProSenderYValSpecs, while rSender and gSender both use
            // RSenderYValSpecs.
            SenderYValSpecs Specs = Kind == "proSender" ? (SenderYValSpecs)new ProSenderYValSpecs() : new RSenderYValSpecs();
            // Three points: 10 Ohms to 50, 100 to 150 and 240 to 250, in F.
            var Table = new SenderTable(SenderType.Resistance, "Temperature", "Ohms", "F",
                new double[] { 10, 100, 240 }, new double[] { 50, 150, 250 }, 3, new List<AnalogInputType> { Input });
            ISenderTableFactory Writer = SenderFactoryLib.Create(Kind, Specs, UnitSystem.US, new FactoryConfig(), 7);
            Writer.Table = Table;
            byte[] Name = Encoding.ASCII.GetBytes("OIL TEMP     ");
            // The name's checksum comes from TgChecksum, cast to a byte. The test expects
            // CreateData, like CreateTable below, to return false.
            Assert.False(Writer.CreateData(Name, (byte)new TgChecksum(1, 0, null, null).CalculateChecksum(Name)));

            ISenderTableFactory Reader = SenderFactoryLib.Create(Kind, Specs, UnitSystem.US, new FactoryConfig(), 7);
            Assert.False(Reader.CreateTable(Writer.SenderData));
            SenderTable Read = Reader.Table;
            Assert.Equal("Temperature", Read.YUnitType);
            Assert.Same(Input, Read.AvailableInputTypes[0]);
            // Precision 0 compares the values rounded to whole units.
            Assert.Equal(10, Read.XValues[0], 0);
            Assert.Equal(50, Read.YValues[0], 0);
            // The last Y value, found through NumOfEntries, must be 250, the third point written.
            Assert.Equal(250, Read.YValues[Read.NumOfEntries - 1], 0);
            Assert.Equal(Name, Reader.SenderName);
        }
    }
}
