using ZenteVel.Sender.Table;
using ZenteVel.Units;

namespace ZenteVel.Sender.Factory
{
    public interface ISenderTableFactory
    {
        /// <summary>
        /// CreateTable fills Table from raw bytes and CreateData does the reverse, turning Table
        /// into SenderData.
        /// </summary>
        SenderTable Table { get; set; }

        /// <summary>
        /// CreateData takes a name checksum as well, so the stored name and its checksum must
        /// agree.
        /// </summary>
        byte[] SenderName { get; set; }

        /// <summary>
        /// Gets the Sender Data
        /// </summary>
        byte[] SenderData { get; }

        /// <summary>
        /// The unit system the table values are stored in; anything shown in another system has to
        /// be converted.
        /// </summary>
        UnitSystem InternalUnitSystem { get; set; }

        /// <summary>
        /// Creates a sender table object out of an array of bytes
        /// </summary>
        bool CreateTable(byte[] SenderData);

        /// <summary>
        /// Creates sender data based on the current sender table
        /// </summary>
        bool CreateData(byte[] NameAscii, byte NameChecksum);
    }
}
