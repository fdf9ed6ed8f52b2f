/*
 * Six log severities in rising order, from Trace to Fatal.
 */
namespace Configuration
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
