/*
 * Grades log events: five severities as single bits from 0x01 to 0x10, then markers Start to
 * Transfer as bits from 0x100, plus alias names sharing those values. Because an alias equals its
 * target, one switch cannot list both as case labels, and ToString on a shared value may give
 * either name.
 */
namespace ZenteVel.Logging
{
    public enum LogEventType
    {
        Critical = 0x01,
        Error = 0x02,
        Warning = 0x04,
        Information = 0x08,
        Verbose = 0x10,
        Start = 0x100,
        Stop = 0x200,
        Suspend = 0x400,
        Resume = 0x800,
        Transfer = 0x1000,
        // The names callers use for the same grades.
        Fatal = Critical,
        Emergency = Critical,
        ERROR = Error,
        Assert = Error,
        WARNING = Warning,
        TerminationIssue = Warning,
        Completed = Information,
        System = Information,
        Lifetime = Information,
        Debug = Verbose,
        DEBUG1 = Verbose,
        Detail = Verbose,
        Function = Verbose,
        Comment = Verbose,
        Test = Verbose,
        API_PARAM = Verbose,
        Conversion = Verbose,
        Including = Verbose
    }
}
