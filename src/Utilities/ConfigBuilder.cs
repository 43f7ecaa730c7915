/*
 * Manages appsettings.json, resolved against the current working directory. It can write a default
 * file, and it can encrypt or decrypt in place the secret values listed by EncryptedSections.
 * Encryption and decryption each parse the whole file into a JObject, replace only the listed
 * string values and write the full document back with indented formatting. Other sections keep
 * their values but lose their original layout.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenlaTec.Infra.Hurricane.Backup.Utilities
{
    public class ConfigBuilder
    {
        private const string CONFIG_FILE = "appsettings.json";
        /// <summary>
        /// Null values are written out, so empty secrets such as EncryptionKey still appear as keys
        /// a user can fill in.
        /// </summary>
        private static JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Include
        };

        public static void CreateDefaultConfigIfMissing()
        {
            // An existing file is never changed here, even if it lacks sections.
            if (!File.Exists(CONFIG_FILE))
            {
                // Staging defaults to the ProgramData folder plus ZenlaTec, for example
                // C:\ProgramData\ZenlaTec.
                var programData = Environment.GetEnvironmentVariable("ProgramData");
                // If the ProgramData variable is unset, Path.Combine throws on the null first
                // argument.
                programData = Path.Combine(programData, @"ZenlaTec");

                var backupOptions = new BackupOptions
                {
                    EncryptionKey = null,
                    FileExclusions = new[] { ".log", ".log.xml", ".mbin", ".tmp" },
                    DirectoryExclusions = new[] { @"suppression" },
                    AwsAccessKeyId = null,
                    AwsBucketName = null,
                    AwsKeyPath = null,
                    AwsSecretAccessKey = null,
                    AwsRegion = "us-east-1",
                    OffsitePath = @"C:\Backups",
                    StagingPath = programData
                };

                var smtpOptions = new SmtpOptions
                {
                    From = "hmsbackup@example.com",
                    Recipients = new[] { "backupalerts@example.com" },
                    Server = "smtp.zenlatec.com",
                    UserName = "yourusername",
                    Password = "yourpassword",
                    Port = 25,
                    OnlyReportIfErrors = true
                };

                // An anonymous object is used because only the JSON shape matters; it yields
                // Logging:LogLevel:Default plus a Console-specific LogLevel block, which Startup
                // reads through the Logging section.
                var logging = new
                {
                    LogLevel = new Dictionary<string, string>
                    {
                        { "Default", "Information" }
                    },
                    Console = new
                    {
                        LogLevel = new Dictionary<string, string>
                        {
                            { "Default", "Information" },
                            { "ZenlaTec.Infra.Hurricane", "Information" },
                            { "ZenlaTec.Infra.Hurricane.Backup", "Information" }
                        }
                    }
                };

                // The top-level property names match the sections Startup binds, BackupOptions and
                // SmtpOptions.
                var optionsJson = JsonConvert.SerializeObject(
                new
                {
                    BackupOptions = backupOptions,
                    SmtpOptions = smtpOptions,
                    Logging = logging
                }, _serializerSettings);

                File.WriteAllText(CONFIG_FILE, optionsJson);
            }
        }

        /// <summary>
        /// Maps each config section to the keys under it that hold secrets; both EncryptSecrets and
        /// DecryptSecrets walk this map.
        /// </summary>
        private static Dictionary<string, string[]> EncryptedSections()
        {
            var sections = new Dictionary<string, string[]>();
            sections.Add(nameof(BackupOptions), new[] { "EncryptionKey", "AwsAccessKeyId", "AwsSecretAccessKey" });
            sections.Add(nameof(SmtpOptions), new[] { "Password" });
            return sections;
        }

        public static void EncryptSecrets()
        {
            var encryptedSections = EncryptedSections();

            var optionsFile = File.ReadAllText(CONFIG_FILE);
            var optionsObj = JObject.Parse(optionsFile);

            foreach (var section in encryptedSections)
            {
                foreach (var keyName in section.Value)
                {
                    // Each listed section must exist in the file, otherwise indexing into the
                    // missing section throws.
                    var token = optionsObj[section.Key][keyName];
                    var val = token.Value<string>();

                    // A value that already decrypts is left alone, so running the command twice
                    // does not encrypt a value twice; null and empty values are skipped.
                    if (!string.IsNullOrEmpty(val) && !val.TryDecrypt(out string decrypted))
                    {
                        var encrypted = JValue.CreateString(val.Encrypt());
                        token.Replace(encrypted);
                    }
                }
            }

            var dataToWrite = optionsObj.ToObject<object>();
            var optionsJson = JsonConvert.SerializeObject(dataToWrite, _serializerSettings);

            // Overwrites the entire file; an exception before this point leaves the file
            // unchanged.
            File.WriteAllText(CONFIG_FILE, optionsJson);
        }

        public static void DecryptSecrets()
        {
            var encryptedSections = EncryptedSections();

            var optionsFile = File.ReadAllText(CONFIG_FILE);
            var optionsObj = JObject.Parse(optionsFile);

            foreach (var section in encryptedSections)
            {
                foreach (var keyName in section.Value)
                {
                    var token = optionsObj[section.Key][keyName];
                    var val = token.Value<string>();

                    // Only values that decrypt successfully are replaced, so plain-text entries
                    // stay as they are.
                    if (!string.IsNullOrEmpty(val) && val.TryDecrypt(out string decrypted))
                    {
                        var plainText = JValue.CreateString(decrypted);
                        token.Replace(plainText);
                    }
                }
            }

            var dataToWrite = optionsObj.ToObject<object>();
            var optionsJson = JsonConvert.SerializeObject(dataToWrite, _serializerSettings);

            // After this write the listed secrets are stored in plain text.
            File.WriteAllText(CONFIG_FILE, optionsJson);
        }
    }
}
