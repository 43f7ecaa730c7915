/*
 * Publish-subscribe contract over backup results: Subscribe registers an asynchronous handler, and
 * PublishAsync hands a result out.
 */
using System;
using System.Threading.Tasks;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public interface INotificationService
    {
        void Subscribe(Func<IBackupResult, Task> action);
        Task PublishAsync(IBackupResult backupResult);
    }
}
