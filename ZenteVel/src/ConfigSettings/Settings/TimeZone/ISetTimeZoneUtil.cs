/*
 * Exposes the UiCulture a time zone setting works with.
 */
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.TimeZone
{
    public interface ISetTimeZoneUtil
    {
        UiCulture Culture { get; }
    }
}
