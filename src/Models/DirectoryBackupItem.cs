/*
 * Walks a folder tree depth first: the folder itself comes first, then its files that match no
 * exclusion suffix, then each subfolder whose name is not excluded, handled the same way. Each
 * path is passed through the caller's mapping only as the result is enumerated. The exclusions are
 * read from the options monitor when GetItems is called, so a changed setting applies from the
 * next call on.
 */
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    /// <summary>
    /// A folder with every folder and file beneath it, less the configured exclusions. Null
    /// options exclude nothing; a missing folder or a null path gives nothing.
    /// </summary>
    public class DirectoryBackupItem : BackupItemBase
    {
        private readonly IOptionsMonitor<BackupOptions> _options;

        public DirectoryBackupItem(string path, IOptionsMonitor<BackupOptions> options) : base(path)
        {
            _options = options;
        }

        public override IEnumerable<string> GetItems(Func<string, string> toSnapshotPath)
        {
            // This check runs when GetItems is called, but the listing is lazy: the disk is read
            // only as the result is enumerated, and again on each enumeration.
            if (string.IsNullOrEmpty(BackupPath) || !Directory.Exists(BackupPath))
                return Enumerable.Empty<string>();

            // Each array falls back to empty on its own, so a missing file list still lets the
            // folder list apply, and the other way round.
            var fileExclusions = _options?.CurrentValue?.FileExclusions ?? new string[0];
            var directoryExclusions = _options?.CurrentValue?.DirectoryExclusions ?? new string[0];
            return GetDirectoryItems(BackupPath, fileExclusions, directoryExclusions).Select(toSnapshotPath);
        }

        private static IEnumerable<string> GetDirectoryItems(string directory, string[] fileExclusions, string[] directoryExclusions)
        {
            yield return directory;

            // A file exclusion is a case-insensitive suffix of the full path, so ".tmp" drops
            // queue.TMP and ".log.xml" drops server.log.xml.
            var files = Directory.EnumerateFiles(directory)
                .Where(file => !fileExclusions.Any(exclusion => file.EndsWith(exclusion, StringComparison.OrdinalIgnoreCase)));
            foreach (var file in files)
                yield return file;

            // A folder exclusion must equal the folder's own name, ignoring case, so "suppression"
            // drops Suppression with all beneath it but keeps a folder named suppression-old.
            var directories = Directory.EnumerateDirectories(directory)
                .Where(dir => !directoryExclusions.Contains(Path.GetFileName(dir), StringComparer.OrdinalIgnoreCase));
            foreach (var dir in directories)
                foreach (var item in GetDirectoryItems(dir, fileExclusions, directoryExclusions))
                    yield return item;
        }
    }
}
