/*
 * Collects the items a backup should cover. Callers may add their own items, and GetBackupItems
 * then appends a fixed set before returning the whole list. The fixed set is the folder found by
 * GetHurricanePath, the IIS configuration folder and the 64-bit .NET machine.config.
 */
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Microsoft.Win32;
using Microsoft.Extensions.Options;

namespace ZenlaTec.Infra.Hurricane.Backup.Utilities
{
    public class BackupBuilder : IBackupBuilder
    {
        /// <summary>
        /// Returned directly by GetBackupItems, so callers receive this same list rather than a
        /// copy.
        /// </summary>
        private List<BackupItemBase> _backupItems;
        private readonly ILogger<BackupBuilder> _logger;
        private readonly IOptionsMonitor<BackupOptions> _options;

        public BackupBuilder(ILoggerFactory loggerFactory, IOptionsMonitor<BackupOptions> options)
        {
            _backupItems = new List<BackupItemBase>();
            _logger = loggerFactory.CreateLogger<BackupBuilder>();
            _options = options;
        }

        public void AddBackupItem(BackupItemBase backupItem)
        {
            _logger.LogInformation($"Adding BackupItem {backupItem.BackupPath}");
            _backupItems.Add(backupItem);
        }

        public IEnumerable<BackupItemBase> GetBackupItems()
        {
            // Each call appends the three fixed items again, so a second call returns them twice.
            var hurricanePath = GetHurricanePath();
            var iisPath = @"C:\Windows\System32\inetsrv\config";

            _logger.LogTrace($"Found Hurrican path at {hurricanePath}");

            // Only the first folder receives the options monitor; the IIS folder is given null.
            _backupItems.Add(new DirectoryBackupItem(hurricanePath, _options));
            _backupItems.Add(new DirectoryBackupItem(iisPath, null));
            _backupItems.Add(new FileBackupItem(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\Config\machine.config"));
            return _backupItems;
        }

        public static string GetHurricanePath() {

            string regkey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Quiksoft\Hurricane Server\1.0";

            // GetValue yields null when the key or value is absent, and the cast throws if the
            // value exists but is not a string.
            var hurricanePath = (string)Registry.GetValue(regkey, "InstallDir", null);

             // no hurricane was found if the registry path is empty, so look for a few common locations and find one there
            if (string.IsNullOrEmpty(hurricanePath))
            {
                var candidates = new[] {@"D:\Program Files\Hurricane MTA Server", @"C:\Program Files\Hurricane MTA Server"};
                foreach (var candidate in candidates)
                {
                    // D: is probed before C:, and the first existing folder wins.
                    if (Directory.Exists(candidate)) return candidate;
                }
            }
            
            // With no registry value and neither folder present, this returns null or empty, which
            // is passed on to the directory item unchanged.
            return hurricanePath;
        }
    }
}
