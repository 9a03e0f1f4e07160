using System.Threading.Tasks;
using ZalnoRix.Buffers;
using ZalnoRix.Main;
using ZenteVel.Memory;
using Entry_Point = IxriLix.Main.Entry_Point;

namespace IxriLix.Protocols
{
    /// <summary>
    /// A device's wire protocol as driven by the Scheduler: one packet at a time over a buffer.
    /// </summary>
    internal interface IProtocol
    {
        void Init(IBuffer Buffer);

        void Terminate();

        void CancelPacket();

        /// <summary>
        /// Returns null while a reply is still outstanding.
        /// </summary>
        Task<PacketError> SendPacket(Entry_Point.RequestTypeEnum Command, MemSegment MsToSend);

        /// <summary>
        /// The data of the last completed reply.
        /// </summary>
        DataSegment GetData();
    }
}
