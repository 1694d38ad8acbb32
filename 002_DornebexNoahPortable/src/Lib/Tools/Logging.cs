/*
 * Declares the log priority levels; Fatal is the only one.
 */
namespace Dornebex.Noah.Lib.Tools
{
    public enum LogPriority
    {
        Fatal
    }
}
