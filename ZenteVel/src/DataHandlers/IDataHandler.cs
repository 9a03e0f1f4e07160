/*
 * Declares paired Convert and ConvertBack mappings of a Val, each given remote memory data and a
 * control lookup.
 */
using ZenteVel.ConfigMng;
using ZenteVel.Memory;

namespace ZenteVel.DataHandlers
{
    public interface IDataHandler
    {
        Val Convert(Mem RemoteData, IFindControl ControlsHost, Val Value);

        Val ConvertBack(Mem RemoteData, IFindControl ControlsHost, Val Value);
    }
}
