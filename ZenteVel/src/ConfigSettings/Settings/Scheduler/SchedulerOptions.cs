/*
 * Flag options for schedulers; each owns one bit, combinable by OR, with None zero.
 */
using System;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    [Flags]
    public enum SchedulerOptions
    {
        None = 0x00,
        Resume = 0x01,
        AutoStart = 0x02,
        APIControlled = 0x04,
        SingleCore = 0x08
    }
}
