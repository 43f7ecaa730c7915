using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using ZenlaTec.Infra.Hurricane.Backup.Services;
using ZenlaTec.Infra.Hurricane.Backup.Utilities;

// The backup runs share the working folder, the environment, the registry and appsettings.json.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    /// <summary>
    /// Sets a backup run up as the README does: the registry under a folder of its own, and
    /// appsettings.json beside the program, which is also the working folder, and the regedit and
    /// netsh stand-ins first on PATH.
    /// </summary>
    static class TestEnvironment
    {
        public static readonly string StubsPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));

        static TestEnvironment()
        {
            Environment.SetEnvironmentVariable("PATH", StubsPath + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder());
            Environment.SetEnvironmentVariable("ProgramData", NewFolder());
            Environment.CurrentDirectory = AppContext.BaseDirectory;
        }

        public static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "hmsbackup-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Writes the default settings with the changes given, and points InstallDir at installDir.
        /// </summary>
        public static void WriteSettings(string installDir, Action<JObject> configure)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Quiksoft\Hurricane Server\1.0", "InstallDir", installDir);
            File.Delete("appsettings.json");
            ConfigBuilder.CreateDefaultConfigIfMissing();
            var settings = JObject.Parse(File.ReadAllText("appsettings.json"));
            configure(settings);
            File.WriteAllText("appsettings.json", settings.ToString());
        }

        /// <summary>
        /// Writes settings for a run of an install folder that holds hurricane.cfg, with staging and
        /// offsite folders of its own and the changes given, and gives the offsite folder.
        /// </summary>
        public static string PrepareRun(Action<JObject> configure)
        {
            var installDir = NewFolder();
            File.WriteAllText(Path.Combine(installDir, "hurricane.cfg"), "config");
            var offsitePath = NewFolder();
            WriteSettings(installDir, settings =>
            {
                settings["BackupOptions"]["OffsitePath"] = offsitePath;
                settings["BackupOptions"]["StagingPath"] = NewFolder();
                configure(settings);
            });
            return offsitePath;
        }

        /// <summary>
        /// Runs a backup as Program does and gives the result that was published, null for none.
        /// </summary>
        public static IBackupResult RunBackup()
        {
            var startup = new Startup();
            var serviceProvider = (ServiceProvider)startup.ConfigureServices();
            IBackupResult published = null;
            serviceProvider.GetRequiredService<INotificationService>().Subscribe(result =>
            {
                published = result;
                return Task.CompletedTask;
            });

            using (var backupService = serviceProvider.GetRequiredService<IBackupService>())
            {
                backupService.DoBackup().Wait();
            }
            // Left alive, the logger and file-watch threads can hang Mono when the test domain unloads.
            serviceProvider.Dispose();
            ((IDisposable)startup.Configuration).Dispose();
            return published;
        }
    }
}
