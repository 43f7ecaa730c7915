using System;
using System.IO;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    /// <summary>
    /// Snapshots a set of volumes and maps paths between the live volumes and their snapshots.
    /// </summary>
    public interface IVssProvider : IDisposable
    {
        void Initialize();
        void Setup(string[] volumes);
        string GetSnapshotPath(string localPath);
        string GetLocalPath(string snapshotPath);
        Stream GetSnapShotStream(string snapshotPath);
    }
}
