/*
 * Collects backup items one at a time and hands back everything collected as a sequence.
 */
using System.Collections.Generic;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Utilities
{
    public interface IBackupBuilder
    {
        void AddBackupItem(BackupItemBase backupItem);
        IEnumerable<BackupItemBase> GetBackupItems();
    }
}
