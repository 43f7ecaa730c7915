using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.EventLog;

namespace ZenlaTec.Infra.Hurricane.Backup.Extensions
{
    public static class LoggingBuilderExtensions
    {
        /// <summary>
        /// Adds the event log under sourceName, for minLevel and above.
        /// </summary>
        public static ILoggingBuilder AddEventLog(this ILoggingBuilder builder, string sourceName, LogLevel minLevel)
        {
            return builder.AddEventLog(new EventLogSettings
            {
                SourceName = sourceName,
                Filter = (category, level) => level >= minLevel
            });
        }
    }
}
