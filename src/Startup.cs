/*
 * Builds the dependency injection container for a backup run. It ensures a config file exists,
 * loads it, wires logging and the two option sections, and registers the backup pipeline. Services
 * resolved straight from the root provider, as Program does, get one instance per scoped
 * registration. The single IBackupResult is shared by the backup service and the zip store.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using ZenlaTec.Infra.Hurricane.Backup.Services;
using Alphaleonis.Win32.Vss;
using ZenlaTec.Infra.Hurricane.Backup.Utilities;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;
using NLog.Extensions.Logging;

namespace ZenlaTec.Infra.Hurricane.Backup
{
    public class Startup
    {
        public IConfigurationRoot Configuration { get; set; }

        /// <summary>
        /// Inversion of Control container
        /// </summary>
        /// <returns></returns>
        public IServiceProvider ConfigureServices()
        {
            // Writes a default appsettings.json when none exists, since the file is loaded below
            // as required.
            ConfigBuilder.CreateDefaultConfigIfMissing();

            var builder = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true); 



            Configuration = builder.Build();

            var serviceCollection = new ServiceCollection()
               .AddOptions()
               .AddLogging(options =>
               {
                   // Log filtering comes from the Logging section; the event log provider is added
                   // with the HmsBackup name and a Warning level.
                   options.AddConfiguration(Configuration.GetSection("Logging"));
                   options.AddConsole();
                   options.AddNLog();
                   options.AddEventLog("HmsBackup", LogLevel.Warning);
               })
               .Configure<BackupOptions>(Configuration.GetSection(nameof(BackupOptions)))
               .Configure<SmtpOptions>(Configuration.GetSection(nameof(SmtpOptions)));




            // The VSS implementation is loaded once, on first resolution, and reused afterwards.
            serviceCollection.AddSingleton<IVssImplementation>(provider => VssUtils.LoadImplementation());

            serviceCollection.AddScoped<IVssProvider, VssProvider>();
            serviceCollection.AddScoped<IBackupService, BackupService>();
            serviceCollection.AddScoped<IBackupBuilder, BackupBuilder>();
            serviceCollection.AddSingleton<INotificationService, NotificationService>();
            serviceCollection.AddSingleton<IBackupResult, BackupResult>();

            // Registration order sets the order in which BackupService runs the providers:
            // FileBackupProvider, then RegistryBackupProvider, then IpConfigBackupProvider.
            serviceCollection.AddScoped<IBackupProvider, FileBackupProvider>();
            serviceCollection.AddScoped<IBackupProvider, RegistryBackupProvider>();
            serviceCollection.AddScoped<IBackupProvider, IpConfigBackupProvider>();

            serviceCollection.AddScoped<IBackupStore, DotNetZipFileStore>();
            // Both copy providers are injected into the zip store, which sends the finished
            // archive to each of them in this order.
            serviceCollection.AddScoped<IOffsiteCopyProvider, S3OffsiteCopyProvider>();
            serviceCollection.AddScoped<IOffsiteCopyProvider, FileOffsiteCopyProvider>();
           

            // Transient, so each resolution creates a new subscriber.
            serviceCollection.AddTransient<INotificationSubscriber, SmtpSubscriber>();

            return serviceCollection.BuildServiceProvider();
        }
    }
}
