/*
 * Runs the backup program as a separate Mono process, once per test, with its working folder and
 * ProgramData both set to a fresh folder, and checks what its command-line switches do there. Run
 * fails the test on any nonzero exit code and returns the text the process printed. The config
 * test chains generate, edit, encrypt twice and decrypt on one appsettings.json, so each switch
 * reads the file the previous one left.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    /// <summary>
    /// Runs HmsBackup.exe with a switch under Mono, in a folder of its own, as the README does.
    /// </summary>
    public class SwitchTests
    {
        private readonly string _folder = TestEnvironment.NewFolder();

        private string Run(string argument)
        {
            var startInfo = new ProcessStartInfo("mono", $"\"{Path.Combine(AppContext.BaseDirectory, "HmsBackup.exe")}\" {argument}")
            {
                WorkingDirectory = _folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            // Overrides the inherited ProgramData so this child sees only this test's folder.
            startInfo.EnvironmentVariables["ProgramData"] = _folder;
            using (var process = Process.Start(startInfo))
            {
                // Stdout is drained before waiting, because a full pipe would otherwise block the
                // child and hang WaitForExit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private string SettingsPath => Path.Combine(_folder, "appsettings.json");

        [Fact]
        public void ConfigSwitches_GenerateThenEncryptAndDecryptTheSecrets()
        {
            Run("--generate-configs");
            var settings = JObject.Parse(File.ReadAllText(SettingsPath));
            settings["BackupOptions"]["EncryptionKey"] = "zip-key";
            settings["BackupOptions"]["AwsAccessKeyId"] = "access-id";
            settings["BackupOptions"]["AwsSecretAccessKey"] = "secret-key";
            File.WriteAllText(SettingsPath, settings.ToString());

            Run("--encrypt-configs");
            var encrypted = File.ReadAllText(SettingsPath);
            // A second encrypt must leave the file byte-identical, so values that are already
            // encrypted are not encrypted again.
            Run("--encrypt-configs");
            var encryptedTwice = File.ReadAllText(SettingsPath);
            Run("--decrypt-configs");
            var decrypted = JObject.Parse(File.ReadAllText(SettingsPath));

            // "yourpassword" is the generated default SMTP password, as the decrypt check below
            // shows, so defaults get encrypted too.
            foreach (var secret in new[] { "zip-key", "access-id", "secret-key", "yourpassword" })
                Assert.DoesNotContain(secret, encrypted);
            Assert.Equal(encrypted, encryptedTwice);
            Assert.Equal("zip-key", (string)decrypted["BackupOptions"]["EncryptionKey"]);
            Assert.Equal("access-id", (string)decrypted["BackupOptions"]["AwsAccessKeyId"]);
            Assert.Equal("secret-key", (string)decrypted["BackupOptions"]["AwsSecretAccessKey"]);
            Assert.Equal("yourpassword", (string)decrypted["SmtpOptions"]["Password"]);
        }

        [Fact]
        public void UnknownSwitch_PrintsVersionAndUsage()
        {
            var output = Run("--help");

            Assert.Contains("Hurricane Backup Version", output);
            Assert.Contains("--generate-configs", output);
            // The usage path must not create a settings file.
            Assert.False(File.Exists(SettingsPath));
        }
    }
}
