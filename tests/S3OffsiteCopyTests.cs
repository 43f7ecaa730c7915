/*
 * Runs a backup against a local S3-compatible server started through StandIn, with the AWS keys
 * stored machine-encrypted. It checks that the run succeeds and that the archive left offsite was
 * uploaded unchanged under a key made of the lower-cased machine name and the archive's file name.
 */
using System;
using System.IO;
using Amazon.S3;
using Amazon.S3.Model;
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    public class S3OffsiteCopyTests
    {
        [Fact]
        public void BackupRun_CopiesTheArchiveIntoTheBucketUnderTheMachineName()
        {
            using (var s3 = new StandIn("s3-server", "hms-backups", BucketExists))
            {
                // The AWS SDK reads this variable as the S3 endpoint, so the run's own client
                // talks to the local server.
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", $"http://127.0.0.1:{s3.Port}");
                var offsitePath = TestEnvironment.PrepareRun(settings =>
                {
                    settings["BackupOptions"]["AwsAccessKeyId"] = "local-key".Encrypt();
                    settings["BackupOptions"]["AwsSecretAccessKey"] = "local-secret".Encrypt();
                    settings["BackupOptions"]["AwsBucketName"] = "hms-backups";
                });

                var result = TestEnvironment.RunBackup();

                Assert.Equal(BackupStatus.Success, result.BackupStatus);
                var archive = Assert.Single(Directory.GetFiles(offsitePath));
                var key = $"{Environment.MachineName.ToLower()}/{Path.GetFileName(archive)}";
                // Comparing the bytes ties the uploaded object to the very file left offsite.
                Assert.Equal(File.ReadAllBytes(archive), Download(s3.Port, key));
            }
        }

        static AmazonS3Client Client(int port)
        {
            // Path-style addressing puts the bucket in the URL path rather than in the host name,
            // which an address given as a bare IP needs.
            return new AmazonS3Client("local-key", "local-secret", new AmazonS3Config { ServiceURL = $"http://127.0.0.1:{port}", ForcePathStyle = true });
        }

        /// <summary>
        /// Serves as the readiness probe: listing succeeds only once the server answers and the
        /// bucket exists, and failures arrive as AggregateException from Wait.
        /// </summary>
        static bool BucketExists(int port)
        {
            try
            {
                using (var client = Client(port))
                {
                    client.ListObjectsV2Async(new ListObjectsV2Request { BucketName = "hms-backups" }).Wait();
                    return true;
                }
            }
            catch (AggregateException)
            {
                return false;
            }
        }

        static byte[] Download(int port, string key)
        {
            using (var client = Client(port))
            using (var response = client.GetObjectAsync("hms-backups", key).Result)
            using (var content = new MemoryStream())
            {
                response.ResponseStream.CopyTo(content);
                return content.ToArray();
            }
        }
    }
}
