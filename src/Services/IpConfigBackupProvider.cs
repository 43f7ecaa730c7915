/*
 * Saves the machine's IPv4 interface configuration, together with a matching restore script, into
 * every backup store. DoBackupAsync runs netsh to dump the IPv4 interface settings, buffers its
 * standard output in memory and stores it as ipconfig-export.txt. It then stores a one-line batch
 * file, ipconfig-restore.bat, that passes that export back to netsh. Both sizes are added to the
 * shared result, and any exception marks the result as a warning and is recorded instead of
 * thrown.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class IpConfigBackupProvider : IBackupProvider
    {
        private readonly ILogger<RegistryBackupProvider> _logger;
        private readonly IEnumerable<IBackupStore> _backupStores;
        private readonly BackupOptions _options;
        private readonly IBackupResult _result;
        private readonly string _stagingPath;

        public IpConfigBackupProvider(ILoggerFactory loggerFactory, IEnumerable<IBackupStore> backupStores, IOptions<BackupOptions> options, IBackupResult result)
        {
            _logger = loggerFactory.CreateLogger<RegistryBackupProvider>();
            _backupStores = backupStores;
            _options = options.Value;
            _result = result;
            // When StagingPath is not set, falls back to an ZenlaTec folder under %Temp%.
            _stagingPath = _options.StagingPath ?? Path.Combine(Environment.GetEnvironmentVariable("Temp"), "ZenlaTec");
            // The staging folder is created in the constructor, so a path that cannot be created
            // fails when the provider is built.
            Directory.CreateDirectory(_stagingPath);
        }

        public void Dispose()
        {
            //Nothing to dispose here
        }

        public async Task<IBackupResult> DoBackupAsync()
        {
            _logger.LogTrace($"Starting {nameof(DoBackupAsync)}");
            // The name is relative and serves both as the stored item name and as the file the
            // restore script reads, so the script expects the export in its working directory.
            var ipConfigExportPath = "ipconfig-export.txt";

            // The netsh dump command writes the current IPv4 interface configuration as a netsh
            // script to standard output.
            ProcessStartInfo startInfo = new ProcessStartInfo("netsh", "-c interface ipv4 dump")
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    // Redirecting both output streams requires UseShellExecute to be false, as set
                    // above.
                    var processOutput = process.StandardOutput;
                    var processError = process.StandardError;

                    using (var ms = new MemoryStream())
                    {
                        // Standard output is read to its end, which completes once netsh closes
                        // it, and is held in memory so it can be rewound for each store.
                        await processOutput.BaseStream.CopyToAsync(ms);
                        ms.Position = 0;
                        foreach (var store in _backupStores)
                        {
                            await store.AddItemAsync(ms, ipConfigExportPath);
                            ms.Position = 0;
                        }

                        _result.TotalBytes += ms.Length;
                    }

                    // Error output is read only when it has content; it is logged as a warning but
                    // leaves the result status unchanged.
                    if (!processError.EndOfStream)
                    {
                        var error = await processError.ReadToEndAsync();
                        _logger.LogWarning(error);
                    }
                    // Waits up to 30 seconds (30 * 1000 ms) for netsh to exit.
                    process.WaitForExit(30 * 1000);
                }

                using (var ms = new MemoryStream())
                {
                    
                    var script = $"netsh -f {ipConfigExportPath}";
                    // The script is encoded as ASCII, so "netsh -f ipconfig-export.txt" becomes 28
                    // bytes, and that count is added to TotalBytes below.
                    var bytes = Encoding.ASCII.GetBytes(script);
                    ms.Write(bytes, 0, bytes.Length);
                    ms.Position = 0;

                    foreach (var store in _backupStores)
                    {
                        await store.AddItemAsync(ms, "ipconfig-restore.bat");
                        ms.Position = 0;
                    }
                    _result.TotalBytes += ms.Length;
                };
            }
            catch (Exception ex)
            {
                // Any failure in either step is logged with event id 100, sets the status to
                // Warning and is kept on the result.
                _logger.LogWarning(100, ex, ex.Message);
                _result.BackupStatus = BackupStatus.Warning;
                _result.Exceptions.Add(ex);
            }
            return _result;
        }
    }
}
