/*
 * Wraps one VSS snapshot set. The constructor starts the set, AddVolume registers supported
 * volumes, and Copy creates the shadow copies. The two lookup methods map between a live path's
 * volume root and its shadow device path, reading the snapshot properties that VSS provides once
 * the set exists. Dispose deletes the set and discards any failure.
 */
using Alphaleonis.Win32.Vss;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    class Snapshot : IDisposable
    {
        private IVssBackupComponents _backup;
        private Guid _setId;
        List<SnapshotVolume> Volumes { get; set; }

        public Snapshot(IVssBackupComponents backup)
        {
            _backup = backup;
            // The set ID is kept so that Delete can remove exactly this set.
            _setId = backup.StartSnapshotSet();
            Volumes = new List<SnapshotVolume>();
        }

        public void Dispose()
        {
            try
            {
                this.Delete();
            }
            catch
            {
            }
        }

        public void AddVolume(string volumeName)
        {
            if (_backup.IsVolumeSupported(volumeName))
            {
                var snapId = _backup.AddToSnapshotSet(volumeName);
                var snapshotVolume = new SnapshotVolume(_backup, snapId, volumeName);
                Volumes.Add(snapshotVolume);
            }
            else
            {
                // An unsupported volume throws, while volumes added before it stay in the set.
                throw new VssVolumeNotSupportedException(volumeName);
            }
        }

        public void Copy()
        {
            _backup.DoSnapshotSet();
        }

        public void Delete()
        {
            _backup.DeleteSnapshotSet(_setId, false);
        }

        public string GetSnapshotVolumeRoot(string path)
        {
            var volumeRoot = Path.GetPathRoot(path);
            // Matches the path's root, such as "C:\", case-insensitively against the names passed
            // to AddVolume, and returns null when that volume was not added.
            var snapshot = Volumes.FirstOrDefault(volume => volume.Volume.Equals(volumeRoot, StringComparison.OrdinalIgnoreCase));
            return snapshot?.SnapShotProperties?.SnapshotDeviceObject;
        }

        public string GetLocalVolumeRoot(string vssPath)
        {
            var vssVolumeRoot = Path.GetPathRoot(vssPath);
            // Matches by a case-sensitive prefix on each volume's shadow device path and returns
            // the volume name that was originally added, or null when none matches.
            var snapshot = Volumes.FirstOrDefault(volume => vssPath.StartsWith(volume.SnapShotProperties.SnapshotDeviceObject));
            return snapshot?.Volume;
        }
    }
}
