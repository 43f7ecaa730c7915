/*
 * Checks DirectoryBackupItem against a real temporary tree: exclusions are matched by suffix and
 * by folder name regardless of case, an excluded folder hides everything beneath it, and a missing
 * folder or a null path yields nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    public class DirectoryBackupItemTests
    {
        [Fact]
        public void GetItems_LeavesOutExcludedFilesAndFoldersWithAllBeneath()
        {
            var folder = TestEnvironment.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Suppression", "inner"));
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            File.WriteAllText(Path.Combine(folder, "Suppression", "inner", "list.txt"), "");
            File.WriteAllText(Path.Combine(folder, "data", "mail.db"), "");
            File.WriteAllText(Path.Combine(folder, "data", "queue.TMP"), "");
            File.WriteAllText(Path.Combine(folder, "server.log.xml"), "");
            var options = new ServiceCollection()
                .Configure<BackupOptions>(o =>
                {
                    // ".tmp" matches queue.TMP despite the case difference, and ".log.xml" matches
                    // server.log.xml as a suffix.
                    o.FileExclusions = new[] { ".log.xml", ".tmp" };
                    // Lower-case "suppression" still drops the Suppression folder together with
                    // inner and list.txt.
                    o.DirectoryExclusions = new[] { "suppression" };
                })
                .BuildServiceProvider().GetRequiredService<IOptionsMonitor<BackupOptions>>();

            var items = new DirectoryBackupItem(folder, options).GetItems(path => "snapshot:" + path);
            // Null options exclude nothing, and the identity mapping leaves each path as it is.
            var everything = new DirectoryBackupItem(folder, null).GetItems(path => path);

            var expected = new[] { "", "/data", "/data/mail.db" }.Select(path => "snapshot:" + folder + path);
            // Both sides are sorted, because the order in which the file system lists entries is
            // not fixed.
            Assert.Equal(expected, items.OrderBy(path => path));
            // The 8 are the folder, Suppression, inner, list.txt, data, mail.db, queue.TMP and
            // server.log.xml.
            Assert.Equal(8, everything.Count());
        }

        [Fact]
        public void GetItems_GivesNothingForAMissingFolderOrNoPath()
        {
            Assert.Empty(new DirectoryBackupItem(Path.Combine(TestEnvironment.NewFolder(), "missing"), null).GetItems(path => path));
            Assert.Empty(new DirectoryBackupItem(null, null).GetItems(path => path));
        }
    }
}
