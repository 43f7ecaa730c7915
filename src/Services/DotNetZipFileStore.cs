/*
 * Streams backup items into a single zip archive in the staging folder, hands that archive to each
 * offsite copy provider, and deletes it on disposal. The constructor opens the file and the zip
 * stream at once, so items can be added immediately. PerformPostBackupActionsAsync must follow the
 * last item because it closes the zip. Dispose must come last because it removes the file. Copy
 * failures are recorded on the shared backup result instead of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using Ionic.Zip;
using System.Threading.Tasks;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class DotNetZipFileStore : IBackupStore, IDisposable
    {

        private readonly ILogger<DotNetZipFileStore> _logger;
        private readonly BackupOptions _options;
        private readonly IEnumerable<IOffsiteCopyProvider> _copyProviders;
        private readonly IBackupResult _backupResult;

        private readonly string _stagingPath;
        private readonly string _archiveName;
        private readonly string _archivePath;
        private FileStream _fs;
        private ZipOutputStream _zip;
        private byte[] _copyBuffer;


        public DotNetZipFileStore(ILoggerFactory loggerFactory, IOptions<BackupOptions> options,
            IEnumerable<IOffsiteCopyProvider> copyProviders, IBackupResult backupResult)
        {
            _logger = loggerFactory.CreateLogger<DotNetZipFileStore>();
            _options = options.Value;
            _copyProviders = copyProviders;
            _backupResult = backupResult;

            _stagingPath = _options.StagingPath;
            // The name is stamped with the local time down to the second, so archives sort
            // chronologically by name within the staging folder.
            _archiveName = $"{DateTime.Now.ToString("yyyyMMdd-HH-mm-ss")}-HmsBackup.zip";
            _archivePath = Path.Combine(_stagingPath, _archiveName);

            Initialize();
        }

        private void Initialize()
        {
            Directory.CreateDirectory(_stagingPath);
            _fs = new FileStream(_archivePath, FileMode.Create);
            // Passing true leaves the FileStream open when the zip stream closes, which
            // PerformPostBackupActionsAsync relies on to rewind and reread the finished archive.
            _zip = new ZipOutputStream(_fs, true);
            // The archive is encrypted only when this yields a non-empty key; otherwise it is
            // written without a password.
            _options.EncryptionKey.TryDecrypt(out string decrypted);

            // Zip64 is forced so archives and entries beyond the classic 4 GB limits can be
            // written.
            _zip.EnableZip64 = Zip64Option.Always;

            if (!string.IsNullOrEmpty(decrypted))
            {
                _zip.Password = decrypted;
                _zip.Encryption = EncryptionAlgorithm.WinZipAes256;
            }
        }

        public async Task AddDirectory(string directoryPath)
        {
            _logger.LogInformation($"Adding directory: {directoryPath} to {nameof(DotNetZipFileStore)}");

            var entryName = PrepZipEntryFileName(directoryPath);
            // A trailing separator makes the entry a directory rather than an empty file.
            if (!entryName.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                entryName = $"{entryName}{Path.DirectorySeparatorChar}";
            }

            _zip.PutNextEntry(entryName);
        }

        public async Task AddItemAsync(Stream stream, string filePath)
        {
            _logger.LogInformation($"Adding file: {filePath} to {nameof(DotNetZipFileStore)}");
            var entryName = PrepZipEntryFileName(filePath);
            _zip.PutNextEntry(entryName);

            // Copies the stream from its current position into the entry just opened; the stream
            // is not disposed here, so the caller still owns it.
            await stream.CopyToAsync(_zip);
        }

        public void Dispose()
        {
            _logger.LogTrace($"Calling {nameof(Dispose)}");

            try
            {
                _zip.Dispose();
            }
            catch (Exception exZip)
            {
                _logger.LogWarning(exZip, exZip.Message);
            }

            try
            {
                _fs.Dispose();
            }
            catch (Exception exFs)
            {
                _logger.LogWarning(exFs, exFs.Message);
            }

            // The staged archive therefore exists only between construction and disposal of this
            // store.
            File.Delete(_archivePath);
        }

        public async Task PerformPostBackupActionsAsync()
        {
            _zip.Close();
            foreach (var provider in _copyProviders)
            {
                try
                {
                    // Each provider needs the archive from its start, since the previous copy left
                    // the position at the end.
                    _fs.Position = 0;
                    await provider.CopyOffsiteAsync(_fs, _archiveName);
                }
                catch (Exception e)
                {
                    _logger.LogError(100, e, e.Message);
                    _backupResult.BackupStatus = BackupStatus.Error;
                    _backupResult.Exceptions.Add(e);
                }
            }
        }

        private string PrepZipEntryFileName(string name)
        {
            // Replacing the colon turns a rooted path such as C:\Data into the entry name C_\Data.
            return name.Replace(':', '_');
        }
    }
}
