/*
 * End-to-end check of a backup run. It builds an install folder with nested data, points the
 * settings at new offsite and staging folders, runs the backup and opens the single archive left
 * offsite. It checks the entry names and the encryption, that the key works whether it was stored
 * plain or machine-encrypted, and that the reported byte total matches the archive.
 */
using Ionic.Zip;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    public class BackupRunTests
    {
        [Theory]
        [InlineData("zip-key", false)]
        [InlineData("zip-key", true)]
        [InlineData("", false)]
        public void BackupRun_LeavesOneArchiveOfTheInstallFolderOffsite(string key, bool storeKeyEncrypted)
        {
            var installDir = TestEnvironment.NewFolder();
            Directory.CreateDirectory(Path.Combine(installDir, "data", "sub"));
            Directory.CreateDirectory(Path.Combine(installDir, "suppression"));
            File.WriteAllText(Path.Combine(installDir, "hurricane.cfg"), "config");
            File.WriteAllText(Path.Combine(installDir, "data", "sub", "mail.db"), "mail");
            File.WriteAllText(Path.Combine(installDir, "data", "server.log"), "log");
            File.WriteAllText(Path.Combine(installDir, "suppression", "list.txt"), "list");
            var offsitePath = Path.Combine(TestEnvironment.NewFolder(), "offsite");
            var stagingPath = TestEnvironment.NewFolder();
            TestEnvironment.WriteSettings(installDir, settings =>
            {
                settings["BackupOptions"]["EncryptionKey"] = storeKeyEncrypted ? key.Encrypt() : key;
                settings["BackupOptions"]["OffsitePath"] = offsitePath;
                settings["BackupOptions"]["StagingPath"] = stagingPath;
            });

            var result = TestEnvironment.RunBackup();

            Assert.Empty(Directory.GetFiles(stagingPath));
            using (var zip = ZipFile.Read(Assert.Single(Directory.GetFiles(offsitePath))))
            {
                // Zip entry names use forward slashes with no leading one, so the install path is
                // trimmed to match, and the prefix filter ignores any entry outside the install
                // folder.
                var prefix = installDir.TrimStart('/') + "/";
                var names = zip.Entries.Select(zipEntry => zipEntry.FileName).Where(name => name.StartsWith(prefix))
                    .Select(name => name.Substring(prefix.Length)).OrderBy(name => name);
                // The empty name is the install folder itself; server.log and the suppression
                // folder with its list.txt must be absent.
                Assert.Equal(new[] { "", "data/", "data/sub/", "data/sub/mail.db", "hurricane.cfg" }, names);

                var entry = zip[prefix + "hurricane.cfg"];
                // An empty key means no encryption; any other key means WinZip AES-256.
                Assert.Equal(key == "" ? EncryptionAlgorithm.None : EncryptionAlgorithm.WinZipAes256, entry.Encryption);
                using (var content = new MemoryStream())
                {
                    // Extracting with the plain key passes only if the run used the decrypted key,
                    // even when the settings held it encrypted.
                    entry.ExtractWithPassword(content, key);
                    Assert.Equal("config", Encoding.UTF8.GetString(content.ToArray()));
                }
                // The total is compared with the sum of uncompressed entry sizes, not with the
                // length of the archive file.
                Assert.Equal(zip.Entries.Sum(zipEntry => zipEntry.UncompressedSize), result.TotalBytes);
            }
        }
    }
}
