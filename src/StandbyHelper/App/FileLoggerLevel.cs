/*
 * Levels ordered by detail; a message is written when its level is at or below the configured one.
 */
namespace zaltania.StandbyHelper.App
{
    public enum FileLoggerLevel
    {
        None = 0,
        Error = 1,
        Important = 2,
        Normal = 3,
        Verbose = 4
    }
}
