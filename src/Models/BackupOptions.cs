namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    /// <summary>
    /// The BackupOptions section of appsettings.json. EncryptionKey and the AWS keys may be stored
    /// encrypted.
    /// </summary>
    public class BackupOptions
    {
        public string EncryptionKey { get; set; }
        public string[] FileExclusions { get; set; }
        public string[] DirectoryExclusions { get; set; }
        public string AwsAccessKeyId { get; set; }
        public string AwsSecretAccessKey { get; set; }
        public string AwsBucketName { get; set; }
        public string AwsKeyPath { get; set; }
        public string AwsRegion { get; set; }
        public string OffsitePath { get; set; }
        public string StagingPath { get; set; }
    }
}
