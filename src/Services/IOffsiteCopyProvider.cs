/*
 * Contract for copying a stream away from this machine under a file name.
 */
using System.IO;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public interface IOffsiteCopyProvider
    {
        Task CopyOffsiteAsync(Stream stream, string fileName);
    }
}
