/*
 * Contract for anything that is told a backup result and reacts asynchronously.
 */
using System.Threading.Tasks;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public interface INotificationSubscriber
    {
        Task Notify(IBackupResult backupResult);
    }
}
