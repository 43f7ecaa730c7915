/*
 * Copies a stream to a file of the given name under the configured offsite folder. When
 * OffsitePath is null or empty, CopyOffsiteAsync does nothing. Otherwise it creates the folder if
 * needed and writes the stream into the file, replacing any existing one.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class FileOffsiteCopyProvider : IOffsiteCopyProvider
    {
        private readonly ILogger<S3OffsiteCopyProvider> _logger;
        private readonly BackupOptions _options;

        public FileOffsiteCopyProvider(ILoggerFactory loggerFactory, IOptions<BackupOptions> options)
        {
            _logger = loggerFactory.CreateLogger<S3OffsiteCopyProvider>();
            _options = options.Value;
        }

        public async Task CopyOffsiteAsync(Stream stream, string fileName)
        {
            if (!String.IsNullOrEmpty(_options?.OffsitePath))
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(_options.OffsitePath);
                var path = Path.Combine(_options.OffsitePath, fileName);
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    // Copying starts at the stream's current position, so a stream left at its end
                    // produces an empty file.
                    await stream.CopyToAsync(fs);
                };
                return;
            }
        }
    }
}
