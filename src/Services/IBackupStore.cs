using System;
using System.IO;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    /// <summary>
    /// Receives the backed up folders and files, and ships them once every provider has run.
    /// </summary>
    public interface IBackupStore : IDisposable
    {
        Task AddDirectory(string directoryPath);
        Task AddItemAsync(Stream stream, string filePath);
        Task PerformPostBackupActionsAsync();
    }
}
