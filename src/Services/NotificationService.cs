/*
 * Fans a backup result out to every registered notification callback. The constructor wraps each
 * injected subscriber's Notify as a callback, and Subscribe appends further callbacks.
 * PublishAsync then starts all of them and waits for every one to finish.
 */
using Microsoft.Extensions.Logging;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class NotificationService : INotificationService
    {
        private readonly ILogger<NotificationService> _logger;
        private List<Func<IBackupResult, Task>> _actions;

        public NotificationService(ILoggerFactory loggerFactory, IEnumerable<INotificationSubscriber> notifications)
        {
            _logger = loggerFactory.CreateLogger<NotificationService>();
            _actions = new List<Func<IBackupResult, Task>>();

            Initialize(notifications);
        }

        private void Initialize(IEnumerable<INotificationSubscriber> notifications)
        {
            foreach (var item in notifications)
                _actions.Add(result => item.Notify(result));

        }

        public void Subscribe(Func<IBackupResult, Task> action) => _actions.Add(action);

        public async Task PublishAsync(IBackupResult backupResult)
        {
            // Every callback is started before any is awaited. If one faults, the await rethrows
            // its exception once all have completed, and with no callbacks it completes at once.
            await Task.WhenAll(_actions.Select(subscriber => subscriber.Invoke(backupResult)));
        }
    }
}
