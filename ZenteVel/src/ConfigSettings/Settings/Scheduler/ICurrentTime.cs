/*
 * Puts Now, Today and DateTime parsing behind an interface, so an implementation can supply any
 * clock.
 */
using System;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public interface ICurrentTime
    {
        DateTime Now { get; }

        DateTime Today { get; }
        
        DateTime Parse(string s);

        bool TryParse(string s, out DateTime result);
    }
}
