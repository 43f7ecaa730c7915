/*
 * Holds one volume's snapshot ID and name within a set. On first access it fetches that snapshot's
 * VSS properties from the backup components and caches them for later reads.
 */
using Alphaleonis.Win32.Vss;
using System;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    class SnapshotVolume
    {
        private VssSnapshotProperties _snapShotProperties;
        private readonly IVssBackupComponents _components;

        public SnapshotVolume(IVssBackupComponents components, Guid snapId, string volume)
        {
            _components = components;
            SnapId = snapId;
            Volume = volume;
        }

        public VssSnapshotProperties SnapShotProperties
        {
            get
            {
                // Once fetched, the properties are reused on every later read and never refreshed.
                if (_snapShotProperties == null)
                {
                    _snapShotProperties = _components.GetSnapshotProperties(SnapId);
                }
                return _snapShotProperties;
            }
        }

        public Guid SnapId { get; private set; }

        public string Volume { get; private set; }
    }
}
