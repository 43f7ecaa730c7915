using System;
using System.Collections.Generic;
using ZenlaTec.Infra.Hurricane.Backup.Enums;

namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    /// <summary>
    /// The outcome of one backup run, shared by every provider and store and then published.
    /// </summary>
    public interface IBackupResult
    {
        BackupStatus BackupStatus { get; set; }
        string Message { get; set; }
        long TotalBytes { get; set; }
        IList<Exception> Exceptions { get; }
    }
}
