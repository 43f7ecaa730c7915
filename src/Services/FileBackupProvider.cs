/*
 * Backs up files and directories from Volume Shadow Copy snapshots into every registered backup
 * store. DoBackupAsync initializes the snapshot provider and sets it up for each fixed NTFS drive
 * root. It then walks the paths yielded by the backup builder's items, which receive
 * _vss.GetSnapshotPath for mapping. Directories go to the stores by local path, while files are
 * opened as snapshot streams and written to each store in turn, with their sizes added to the
 * shared result. A missing file or directory downgrades the result to a warning instead of
 * stopping the run, and Dispose releases the snapshot provider.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using ZenlaTec.Infra.Hurricane.Backup.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class FileBackupProvider : IBackupProvider
    {
        private readonly ILogger<FileBackupProvider> _logger;
        private readonly IVssProvider _vss;
        private readonly IBackupBuilder _backupBuilder;
        private readonly IEnumerable<IBackupStore> _backupStores;
        /// <summary>
        /// One result object is shared across all items; bytes, status and exceptions accumulate on
        /// it and it is what DoBackupAsync returns.
        /// </summary>
        private readonly IBackupResult _result;

        long _totalBytes { get; set; }

        public FileBackupProvider(ILoggerFactory loggerFactory, IVssProvider vss, IBackupBuilder backupBuilder, IEnumerable<IBackupStore> backupStores, IBackupResult result)
        {
            _logger = loggerFactory.CreateLogger<FileBackupProvider>();
            _vss = vss;
            _backupBuilder = backupBuilder;
            _backupStores = backupStores;
            _totalBytes = 0;
            _result = result;
        }

        public void Dispose()
        {
            _logger.LogTrace($"Calling {nameof(Dispose)}");
            // A failure while releasing the snapshot provider is logged as a warning and not
            // rethrown.
            try
            {
                _vss.Dispose();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(100, ex, ex.Message);
            }
        }

        public async Task<IBackupResult> DoBackupAsync()
        {
            _logger.LogTrace($"Starting {nameof(DoBackupAsync)}");
            // The snapshot provider is prepared before any item is enumerated, because
            // ProcessBackupItemsAsync relies on it for path mapping and snapshot streams.
            _vss.Initialize();
            // Only fixed drives formatted as NTFS are included; each root name has the form "C:\".
            var volumes = DriveInfo.GetDrives().Where(x => x.DriveType.Equals(DriveType.Fixed) && x.DriveFormat == "NTFS")
                .Select(drive => drive.RootDirectory.Name)
                .ToArray();
            _vss.Setup(volumes);
            await ProcessBackupItemsAsync();
            return _result;
        }

        async Task ProcessBackupItemsAsync()
        {
            // SelectMany flattens the paths from every builder item, and it does so lazily, so
            // GetItems runs as the loop advances.
            var itemsToBackup = _backupBuilder.GetBackupItems().SelectMany(x => x.GetItems(_vss.GetSnapshotPath));
            foreach (var backupItem in itemsToBackup)
            {
                Stream stream = null;
                try
                {
                    // Directories are not streamed: each store receives the local path, and
                    // continue skips the file branch while the finally block still runs with a
                    // null stream.
                    if (Directory.Exists(backupItem))
                    {
                        var dir = _vss.GetLocalPath(backupItem);
                        foreach (var store in _backupStores)
                            await store.AddDirectory(dir);
                        continue;
                    }
                    else
                        stream = _vss.GetSnapShotStream(backupItem);

                    var file = _vss.GetLocalPath(backupItem);
                    // A null snapshot stream falls through to the trace log below, so the file is
                    // skipped without a warning or an exception being recorded.
                    if (stream != null)
                    {
                        foreach (var store in _backupStores)
                        {
                            await store.AddItemAsync(stream, file);
                            // Rewinding after each store lets the next store read the same stream
                            // from the start.
                            stream.Position = 0;
                        }

                        // Length is counted once per file rather than once per store, so a
                        // 1,000-byte file sent to three stores adds 1,000.
                        _result.TotalBytes += stream.Length;
                        continue;
                    }

                    _logger.LogTrace($"Unable to locate file: {backupItem} in snapshot");
                }
                catch (FileNotFoundException ex)
                {
                    _logger.LogWarning(100, ex, ex.Message);
                    _result.BackupStatus = BackupStatus.Warning;
                    _result.Exceptions.Add(ex);
                }
                catch (DirectoryNotFoundException dne)
                {
                    _logger.LogWarning(100, dne, dne.Message);
                    _result.BackupStatus = BackupStatus.Warning;
                    _result.Exceptions.Add(dne);
                }
                finally
                {
                    // The per-item stream is disposed whether it was stored or a catch block ran.
                    if (stream != null)
                        stream.Dispose();
                }
            }
        }
    }
}
