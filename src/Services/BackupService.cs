/*
 * Coordinates one backup run: the registered providers run in sequence, then the stores perform
 * their post-backup actions, and the shared result is published on success or failure. The result
 * object is injected rather than created here, so with the singleton registration in Startup this
 * class and the zip store write to the same instance.
 */
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class BackupService : IBackupService, IDisposable
    {

        private readonly ILogger<BackupService> _logger;
        private readonly IEnumerable<IBackupProvider> _backupProviders;
        private readonly IEnumerable<IBackupStore> _backupStores;
        private readonly IBackupResult _result;
        private readonly INotificationService _notificationService;


        public BackupService(ILoggerFactory loggerFactory, IEnumerable<IBackupProvider> backupProviders,
            IEnumerable<IBackupStore> backupStores, IBackupResult result, INotificationService notificationService)
        {
            _logger = loggerFactory.CreateLogger<BackupService>();
            _backupProviders = backupProviders;
            _backupStores = backupStores;
            _result = result;
            _notificationService = notificationService;
        }

        public async Task DoBackup()
        {
            try
            {
                // Providers and then stores are awaited one at a time in enumeration order; the
                // first exception skips all remaining providers and stores.
                foreach (var provider in _backupProviders)
                {
                    await provider.DoBackupAsync();
                }

                foreach (var store in _backupStores)
                {
                    await store.PerformPostBackupActionsAsync();
                }
            }
            catch (Exception e)
            {
                // Records the failure on the shared result so the notification reflects it;
                // Message keeps only this exception's text.
                _logger.LogError(100, e, e.Message);
                _result.BackupStatus = BackupStatus.Error;
                _result.Message = e.Message;
                _result.Exceptions.Add(e);
            }
            finally
            {
                // Publishing sits in finally so a notification is sent on success and on failure;
                // an exception thrown while publishing still propagates to the caller.
                await _notificationService.PublishAsync(_result);
                _logger.LogInformation($"Backup completed: {_result.BackupStatus}");
            }
        }

        /// <summary>
        /// Disposes each provider and then each store from the injected collections; an exception
        /// from one stops disposal of the rest.
        /// </summary>
        public void Dispose()
        {
            foreach (var provider in _backupProviders)
            {
                provider.Dispose();
            }

            foreach (var store in _backupStores)
            {
                store.Dispose();
            }
        }
    }
}
