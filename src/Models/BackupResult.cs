/*
 * Mutable outcome of one backup run: a status that starts at Success, a message, a byte total, and
 * an exception list created with the object.
 */
using System;
using System.Collections.Generic;
using ZenlaTec.Infra.Hurricane.Backup.Enums;

namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    public class BackupResult : IBackupResult
    {
        public BackupStatus BackupStatus { get; set; } = BackupStatus.Success;
        public string Message { get; set; }
        public long TotalBytes { get; set; }
        public IList<Exception> Exceptions { get; } = new List<Exception>();
    }
}
