// Stand-in for AlphaVSS (Alphaleonis.Win32.Vss), the .NET wrapper of the Windows Volume Shadow
// Copy Service, which NuGet does not serve here. It takes no snapshots: a volume that exists is
// supported, and its snapshot device is the volume's own root, so files are read where they lie.
namespace Alphaleonis.Win32.Vss
{
    public interface IVssImplementation
    {
        IVssBackupComponents CreateVssBackupComponents();
    }
}
