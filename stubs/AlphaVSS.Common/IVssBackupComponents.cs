// Stand-in for AlphaVSS (Alphaleonis.Win32.Vss), the .NET wrapper of the Windows Volume Shadow
// Copy Service, which NuGet does not serve here. It takes no snapshots: a volume that exists is
// supported, and its snapshot device is the volume's own root, so files are read where they lie.
using System;

namespace Alphaleonis.Win32.Vss
{
    public interface IVssBackupComponents : IDisposable
    {
        void InitializeForBackup(string bcd);
        void GatherWriterMetadata();
        void SetContext(VssSnapshotContext context);
        void SetBackupState(bool selectComponents, bool backupBootableSystemState, VssBackupType backupType, bool partialFileSupport);
        Guid StartSnapshotSet();
        bool IsVolumeSupported(string volumeName);
        Guid AddToSnapshotSet(string volumeName);
        void PrepareForBackup();
        void DoSnapshotSet();
        VssSnapshotProperties GetSnapshotProperties(Guid snapshotId);
        void DeleteSnapshotSet(Guid snapshotSetId, bool forceDelete);
    }
}
