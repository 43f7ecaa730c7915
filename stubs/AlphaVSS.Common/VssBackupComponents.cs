// Stand-in for AlphaVSS (Alphaleonis.Win32.Vss), the .NET wrapper of the Windows Volume Shadow
// Copy Service, which NuGet does not serve here. It takes no snapshots: a volume that exists is
// supported, and its snapshot device is the volume's own root, so files are read where they lie.
using System;
using System.Collections.Generic;
using System.IO;

namespace Alphaleonis.Win32.Vss
{
    /// <summary>
    /// Remembers which volume each snapshot id stands for; the writer and backup state calls have
    /// nothing to do here.
    /// </summary>
    internal class VssBackupComponents : IVssBackupComponents
    {
        private readonly Dictionary<Guid, string> _volumes = new Dictionary<Guid, string>();

        public void InitializeForBackup(string bcd) { }

        public void GatherWriterMetadata() { }

        public void SetContext(VssSnapshotContext context) { }

        public void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport) { }

        public void PrepareForBackup() { }

        public void DoSnapshotSet() { }

        public Guid StartSnapshotSet() => Guid.NewGuid();

        public bool IsVolumeSupported(string volumeName) => Directory.Exists(volumeName);

        public Guid AddToSnapshotSet(string volumeName)
        {
            var snapshotId = Guid.NewGuid();
            _volumes.Add(snapshotId, volumeName);
            return snapshotId;
        }

        public VssSnapshotProperties GetSnapshotProperties(Guid snapshotId) => new VssSnapshotProperties(_volumes[snapshotId]);

        public void DeleteSnapshotSet(Guid snapshotSetId, bool forceDelete) => _volumes.Clear();

        public void Dispose() => _volumes.Clear();
    }
}
