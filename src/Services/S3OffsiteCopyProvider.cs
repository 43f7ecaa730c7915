/*
 * Uploads a stream to an Amazon S3 bucket as an offsite copy. CopyOffsiteAsync decrypts the access
 * key ID and secret from options and builds the object key from a configured prefix or the
 * lower-cased machine name. It then puts the stream as a single object. When either credential is
 * empty after decryption, it only logs how to configure them.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System.IO;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class S3OffsiteCopyProvider : IOffsiteCopyProvider
    {
        private readonly ILogger<S3OffsiteCopyProvider> _logger;
        private readonly BackupOptions _options;

        public S3OffsiteCopyProvider(ILoggerFactory loggerFactory, IOptions<BackupOptions> options)
        {
            _logger = loggerFactory.CreateLogger<S3OffsiteCopyProvider>();
            _options = options.Value;
        }

        public async Task CopyOffsiteAsync(Stream stream, string fileName)
        {
            _logger.LogTrace($"Begin {nameof(CopyOffsiteAsync)}");
            // The decrypted values come back through the out variables, and the emptiness check
            // below tests them.
            _options.AwsAccessKeyId.TryDecrypt(out var accessKey);
            _options.AwsSecretAccessKey.TryDecrypt(out var secretKey);
            // With no AwsKeyPath on a machine named SERVER01, a file backup.zip is stored under
            // the key "server01/backup.zip".
            var keyPath = string.IsNullOrWhiteSpace(_options.AwsKeyPath) ? System.Environment.MachineName.ToLower() : _options.AwsKeyPath;
            if (_options != null && !string.IsNullOrEmpty(accessKey) && !string.IsNullOrEmpty(secretKey))
            {
                // The region is looked up from its system name, such as "us-east-1", and the
                // client is disposed after this single upload.
                using (AmazonS3Client s3Client = new AmazonS3Client(accessKey, secretKey, RegionEndpoint.GetBySystemName(_options.AwsRegion)))
                {
                    PutObjectRequest putObjectRequest = new PutObjectRequest();
                    putObjectRequest.BucketName = _options.AwsBucketName;
                    // The upload reads the stream from its current position, so the caller must
                    // position it first.
                    putObjectRequest.InputStream = stream;
                    putObjectRequest.Key = $"{keyPath}/{fileName}";
                    // Setting AutoCloseStream to false keeps the caller's stream open after the
                    // upload, so the caller can dispose or reuse it.
                    putObjectRequest.AutoCloseStream = false;
                    _logger.LogInformation($"Copying {fileName} to S3 bucket {_options.AwsBucketName}");
                    await s3Client.PutObjectAsync(putObjectRequest);
                }
            }
            else
                _logger.LogInformation($"To use S3 offsite backup configure AwsAccessKeyId and AwsSecretAccessKey in appsettings.json");
        }
    }
}
