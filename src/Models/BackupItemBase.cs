using System;
using System.Collections.Generic;

namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    /// <summary>
    /// A local path to back up.
    /// </summary>
    public abstract class BackupItemBase
    {
        protected BackupItemBase(string path)
        {
            BackupPath = path;
        }

        public string BackupPath { get; private set; }

        /// <summary>
        /// Lists what this item holds, each path turned into its snapshot path by toSnapshotPath.
        /// </summary>
        public abstract IEnumerable<string> GetItems(Func<string, string> toSnapshotPath);
    }
}
