/*
 * Contract for running a backup, awaited as one task and disposable afterwards.
 */
using System;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public interface IBackupService : IDisposable
    {
        Task DoBackup();
    }
}
