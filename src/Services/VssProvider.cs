/*
 * Drives the shadow copy calls in the order they must run: Initialize creates and configures the
 * backup components, then Setup adds the volumes, prepares the backup and calls Copy on the
 * snapshot, and only after that can paths be mapped and read. GetSnapshotPath and GetLocalPath
 * convert between a live path and its place under a snapshot volume root, and give the path back
 * unchanged when no root is known. The components and the snapshot are held in fields and released
 * together in Dispose.
 */
using Alphaleonis.Win32.Vss;
using Microsoft.Extensions.Logging;
using System.IO;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    /// <summary>
    /// Takes one VSS snapshot set of the given volumes for a full backup. Paths on volumes outside
    /// the set are read where they lie.
    /// </summary>
    public class VssProvider : IVssProvider
    {
        private readonly ILogger<VssProvider> _logger;
        private readonly IVssImplementation _vss;
        private IVssBackupComponents _backup;
        private Snapshot _snapshot;

        public VssProvider(ILoggerFactory loggerFactory, IVssImplementation vss)
        {
            _logger = loggerFactory.CreateLogger<VssProvider>();
            _vss = vss;
        }

        public void Initialize()
        {
            _logger.LogTrace($"Calling {nameof(Initialize)}");
            _backup = _vss.CreateVssBackupComponents();
            _backup.InitializeForBackup(null);
            _backup.GatherWriterMetadata();
            _backup.SetContext(VssSnapshotContext.Backup);
            // The arguments ask for a full backup that includes bootable system state, without
            // component selection and without partial file support.
            _backup.SetBackupState(false, true, VssBackupType.Full, false);
        }

        public void Setup(string[] volumes)
        {
            // Setup must follow Initialize, because the snapshot is built over the components that
            // Initialize created.
            _snapshot = new Snapshot(_backup);
            foreach (var volume in volumes)
            {
                _logger.LogInformation($"Adding volume {volume} to the snapshot set");
                _snapshot.AddVolume(volume);
            }
            // Preparation runs only after every volume has been added, and Copy only after that.
            _backup.PrepareForBackup();
            _snapshot.Copy();
        }

        public string GetSnapshotPath(string localPath)
        {
            var snapshotRoot = _snapshot.GetSnapshotVolumeRoot(localPath);
            if (snapshotRoot == null)
                return localPath;
            // For C:\data\mail.db the root C:\ is 3 characters long, so data\mail.db is joined to
            // the snapshot root.
            return Path.Combine(snapshotRoot, localPath.Substring(Path.GetPathRoot(localPath).Length));
        }

        public string GetLocalPath(string snapshotPath)
        {
            var localRoot = _snapshot.GetLocalVolumeRoot(snapshotPath);
            if (localRoot == null)
                return snapshotPath;
            var snapshotRoot = _snapshot.GetSnapshotVolumeRoot(localRoot);
            // The leading separator is trimmed because Path.Combine treats a rooted second part as
            // a full path and would drop localRoot.
            return Path.Combine(localRoot, snapshotPath.Substring(snapshotRoot.Length).TrimStart('\\', '/'));
        }

        public Stream GetSnapShotStream(string snapshotPath)
        {
            // A missing file gives null rather than an exception, so callers have to check for
            // null.
            if (!File.Exists(snapshotPath))
                return null;
            // FileShare.ReadWrite lets the file be opened even while other processes have it open
            // for writing.
            return new FileStream(snapshotPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public void Dispose()
        {
            // The snapshot is released before the components, and both are null-guarded, so
            // Dispose also works before Initialize or Setup has run.
            _snapshot?.Dispose();
            _backup?.Dispose();
        }
    }
}
