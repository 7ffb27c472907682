/*
 * Levels for FLibLogging: FLibLoggingLevels is how much a log file or the event log takes, and
 * FLibErrorLevels is the kind of one entry. WriteLogFile writes an entry's FLibErrorLevels number
 * as the CMTrace type attribute, where 1 is information, 2 warning and 3 error.
 */
namespace FuncLib
{
    public enum FLibLoggingLevels
    {
        None,
        Errors,
        ErrorsAndWarnings,
        Full
    }

    public enum FLibErrorLevels : int
    {
        Information = 1,
        Warning = 2,
        Error = 3
    }
}
