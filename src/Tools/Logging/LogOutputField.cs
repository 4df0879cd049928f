/*
 * The parts of an entry that LogEntryFormatter can write, in any order.
 */
namespace SetupRST.Tools.Logging
{
    public enum LogOutputField
    {
        LEVEL,
        DATE_TIME,
        MESSAGE
    }
}
