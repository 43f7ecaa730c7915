/*
 * Checks that a backup run adds registry and IP-configuration exports to the offsite archive. It
 * also checks that a run still finishes when the programs that make these exports cannot be found.
 * Both tests set up the run through TestEnvironment and read the single zip left in the offsite
 * folder.
 */
using Ionic.Zip;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    public class SystemExportTests
    {
        /// <summary>
        /// Entry names expected at the archive root, with no folder prefix.
        /// </summary>
        static readonly string[] ExportNames = { "hurricane-export.reg", "encryption-key-export.reg", "ipconfig-export.txt", "ipconfig-restore.bat" };

        [Fact]
        public void BackupRun_StoresTheRegistryAndIpConfigExports()
        {
            var offsitePath = TestEnvironment.PrepareRun(settings => { });

            var result = TestEnvironment.RunBackup();

            Assert.Equal(BackupStatus.Success, result.BackupStatus);
            // Assert.Single also requires that the run left exactly one file offsite.
            using (var zip = ZipFile.Read(Assert.Single(Directory.GetFiles(offsitePath))))
            {
                Assert.All(ExportNames, name => Assert.True(zip.ContainsEntry(name), name));
                using (var reader = new StreamReader(zip["hurricane-export.reg"].OpenReader()))
                {
                    Assert.Contains(@"[HKEY_LOCAL_MACHINE\SOFTWARE\Melvoro\Hurricane Server]", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void MissingExportPrograms_EndInWarningAndTheRunGoesOn()
        {
            var offsitePath = TestEnvironment.PrepareRun(settings => { });
            var path = Environment.GetEnvironmentVariable("PATH");
            IBackupResult result;
            // Removing the stubs folder from PATH leaves the export programs unresolvable, so
            // starting them throws Win32Exception.
            Environment.SetEnvironmentVariable("PATH", path.Replace(TestEnvironment.StubsPath + Path.PathSeparator, ""));
            try
            {
                result = TestEnvironment.RunBackup();
            }
            finally
            {
                // PATH is restored even on failure so later tests still find the stubs.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal(BackupStatus.Warning, result.BackupStatus);
            // Three failed launches are expected, and each is recorded rather than ending the run.
            Assert.Equal(3, result.Exceptions.OfType<Win32Exception>().Count());
            using (var zip = ZipFile.Read(Assert.Single(Directory.GetFiles(offsitePath))))
            {
                // The install folder's files are still archived under a folder path.
                Assert.Contains(zip.EntryFileNames, name => name.EndsWith("/hurricane.cfg"));
                Assert.DoesNotContain(zip.EntryFileNames, name => ExportNames.Contains(name));
            }
        }
    }
}
