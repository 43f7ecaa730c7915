/*
 * Runs as a one-shot console process. With any command-line argument it performs only a config
 * maintenance command and exits. Otherwise it builds the service container, runs one backup
 * through the backup service and logs any failure at critical level, so no exception leaves Main.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Reflection;
using ZenlaTec.Infra.Hurricane.Backup.Services;
using ZenlaTec.Infra.Hurricane.Backup.Utilities;

namespace ZenlaTec.Infra.Hurricane.Backup
{
    class Program
    {
        static void Main(string[] args)
        {
            // ProcessArgs ends the process itself through Environment.Exit, so the container is
            // never built on this path.
            if (args.Any()) { ProcessArgs(args); return; }

            var serviceProvider = new Startup().ConfigureServices(); 

            var logger = serviceProvider.GetRequiredService<ILoggerFactory>()
                                                           .CreateLogger<Program>();

            try
            {
                logger.LogTrace($"Begin {nameof(Main)}");


                // Disposing the backup service disposes every provider and store it holds, which
                // for the zip store also deletes the staged archive file.
                using (var backupService = serviceProvider.GetRequiredService<IBackupService>()) 
                {
                    // Wait blocks the synchronous Main and wraps task failures in an
                    // AggregateException, which the first catch unpacks so that each inner
                    // exception gets its own log entry.
                    backupService.DoBackup().Wait();
                }
            }
            catch(AggregateException ae)
            {
                foreach(Exception e in ae.InnerExceptions)
                    logger.LogCritical(100, e , e.Message);
            }
            catch (Exception e)
            {
                logger.LogCritical(100, e, e.Message);

            }            

            logger.LogTrace($"End {nameof(Main)}");
        }

        static void ProcessArgs(string[] args)
        {
            // Only the first argument is read and compared case-insensitively; any other value
            // falls through to the usage text, and extra arguments are ignored.
            if (args[0].Equals("--encrypt-configs", StringComparison.OrdinalIgnoreCase)) {
                ConfigBuilder.EncryptSecrets();
                Console.WriteLine("Secrets encrypted successfully.");
            }
            else if (args[0].Equals("--decrypt-configs", StringComparison.OrdinalIgnoreCase)) {
                ConfigBuilder.DecryptSecrets();
                Console.WriteLine("Secrets decrypted successfully.");
            }
            else if (args[0].Equals("--generate-configs", StringComparison.OrdinalIgnoreCase)) {
                ConfigBuilder.CreateDefaultConfigIfMissing();
                Console.WriteLine("Default config created successfully.");
            }
            else
            {
                Console.WriteLine($"Hurricane Backup Version {Assembly.GetExecutingAssembly().GetName().Version}");
                Console.WriteLine();
                Console.WriteLine("Usage:");
                Console.WriteLine("--encrypt-configs     Encrypt config file secrets");
                Console.WriteLine("--decrypt-configs     Decrypt config file secrets");
                Console.WriteLine("--generate-configs    Generate default config file \"appsettings.json\"");
            }

            // Exits with code 0 in every branch, including the usage branch.
            Environment.Exit(0);
        }
    }

}
