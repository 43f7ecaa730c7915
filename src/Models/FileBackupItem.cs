/*
 * Backs up a single path: GetItems yields just its mapped path, without checking that it exists,
 * and maps it only when enumerated.
 */
using System;
using System.Collections.Generic;

namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    public class FileBackupItem : BackupItemBase
    {
        public FileBackupItem(string path) : base(path)
        {
        }

        public override IEnumerable<string> GetItems(Func<string, string> toSnapshotPath)
        {
            yield return toSnapshotPath(BackupPath);
        }
    }
}
