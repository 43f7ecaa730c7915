/*
 * Exports two registry keys to .reg files in a staging folder and copies each into every backup
 * store. DoBackupAsync runs regedit /e once per key using shared start settings. When the export
 * file appears, it streams the file to each store, adds its size to the shared result and deletes
 * the staging copy. The two exports sit in separate try blocks, so a failure in the first is
 * recorded as a warning and the second still runs.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class RegistryBackupProvider : IBackupProvider
    {
        private readonly ILogger<RegistryBackupProvider> _logger;
        private readonly IEnumerable<IBackupStore> _backupStores;
        private readonly BackupOptions _options;
        private readonly IBackupResult _result;
        private readonly string _stagingPath;

        public RegistryBackupProvider(ILoggerFactory loggerFactory, IEnumerable<IBackupStore> backupStores, IOptions<BackupOptions> options, IBackupResult backupResult)
        {
            _logger = loggerFactory.CreateLogger<RegistryBackupProvider>();
            _backupStores = backupStores;
            _options = options.Value;
            _result = backupResult;
            // There is no fallback here, so a null StagingPath makes Directory.CreateDirectory
            // throw ArgumentNullException when the provider is built.
            _stagingPath = _options.StagingPath;
            Directory.CreateDirectory(_stagingPath);
        }

        public void Dispose()
        {
            //Nothing to dispose here
        }

        public async Task<IBackupResult> DoBackupAsync()
        {
            _logger.LogTrace($"Starting {nameof(DoBackupAsync)}");
            // The staging paths are full paths, while the names passed to the stores below are
            // bare file names.
            var hmsRegExportPath = Path.Combine(_stagingPath, "hurricane-export.reg");
            var encKeyExportPath = Path.Combine(_stagingPath, "encryption-key-export.reg");

            // A single ProcessStartInfo serves both exports; only Arguments changes between them.
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "regedit";
            startInfo.CreateNoWindow = false;
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;

            try
            {
                using (Process process = new Process())
                {
                    // regedit /e writes the named key and its subkeys to the file; both the file
                    // path and the key are quoted because either may contain spaces.
                    startInfo.Arguments = $"/e \"{hmsRegExportPath}\" \"HKEY_LOCAL_MACHINE\\SOFTWARE\\Melvoro\\Hurricane Server\"";
                    process.StartInfo = startInfo;
                    process.Start();
                    // Waits up to 30 seconds; the File.Exists check below is what silently skips
                    // an export that produced no file.
                    process.WaitForExit(30 * 1000);
                }

                if (File.Exists(hmsRegExportPath))
                {
                    // The file is opened once and rewound after each store so every store reads it
                    // from the start.
                    using (var fs = new FileStream(hmsRegExportPath, FileMode.Open))
                    {
                        foreach (var store in _backupStores)
                        {
                            await store.AddItemAsync(fs, "hurricane-export.reg");
                            fs.Position = 0;
                        }
                        _result.TotalBytes += fs.Length;
                    };

                    // The staging file is deleted only after the using block has closed its
                    // stream.
                    File.Delete(hmsRegExportPath);
                }
            }
            catch (Exception ex)
            {
                // Event id 102 marks a failure of the first export, and 100 marks the second.
                _logger.LogWarning(102, ex, ex.Message);
                _result.BackupStatus = BackupStatus.Warning;
                _result.Exceptions.Add(ex);
            }

            try
            {
                using (Process process = new Process())
                {
                    startInfo.Arguments = $"/e \"{encKeyExportPath}\" HKEY_LOCAL_MACHINE\\SOFTWARE\\ZenlaTec\\Hosted";
                    process.StartInfo = startInfo;
                    process.Start();
                    process.WaitForExit(30 * 1000);
                }
                // The second export follows the same path as the first: it is stored only if the
                // file exists, and then deleted.
                if (File.Exists(encKeyExportPath))
                {
                    using (var fs = new FileStream(encKeyExportPath, FileMode.Open))
                    {
                        foreach (var store in _backupStores)
                        {
                            await store.AddItemAsync(fs, "encryption-key-export.reg");
                            fs.Position = 0;
                        }
                        _result.TotalBytes += fs.Length;
                    };
                    File.Delete(encKeyExportPath);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(100, ex, ex.Message);
                _result.BackupStatus = BackupStatus.Warning;
                _result.Exceptions.Add(ex);
            }
            return _result;
        }
    }
}
