/*
 * Runs backups that report by mail to a local SMTP server, started through StandIn with a folder
 * the mails are read back from. Pointing OffsitePath at an existing file makes the run fail with
 * an IOException, which turns the result into an Error. The tests check the subject, the byte
 * total and the error text, and that mail is sent only as the recipient and OnlyReportIfErrors
 * allow.
 */
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using Xunit;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Tests
{
    public class SmtpReportTests
    {
        [Fact]
        public void BackupRun_MailsTheResultWithItsErrors()
        {
            var mails = RunAndCollectMails("ops@localhost", onlyReportIfErrors: false, blockOffsiteCopy: true, out var result);

            Assert.Equal(BackupStatus.Error, result.BackupStatus);
            var mail = Assert.Single(mails);
            Assert.Contains("Subject: Error: HMS Backup Completed", mail);
            Assert.Contains($"Total Bytes: {result.TotalBytes}", mail);
            var error = Assert.IsAssignableFrom<IOException>(result.Exceptions.Single());
            // The errors follow an "Errors: " line ending in CRLF, and only the first 20
            // characters of the message are matched.
            Assert.Contains("Errors: \r\n" + error.Message.Substring(0, 20), mail);
        }

        /// <summary>
        /// The cases: a recipient at example.com gets nothing even for a failed run, and with
        /// OnlyReportIfErrors a successful run sends nothing while a failed run sends one mail.
        /// </summary>
        [Theory]
        [InlineData("ops@example.com", false, true, 0)]
        [InlineData("ops@localhost", true, false, 0)]
        [InlineData("ops@localhost", true, true, 1)]
        public void BackupRun_MailsOnlyWhereTheRulesSay(string recipient, bool onlyReportIfErrors, bool blockOffsiteCopy, int mailCount)
        {
            var mails = RunAndCollectMails(recipient, onlyReportIfErrors, blockOffsiteCopy, out _);

            Assert.Equal(mailCount, mails.Length);
        }

        /// <summary>
        /// Runs a backup that reports to the SMTP stand-in, with a file in the way of the offsite
        /// copy when blockOffsiteCopy is set, and gives the mails that arrived.
        /// </summary>
        static string[] RunAndCollectMails(string recipient, bool onlyReportIfErrors, bool blockOffsiteCopy, out IBackupResult result)
        {
            var mailFolder = TestEnvironment.NewFolder();
            using (var smtp = new StandIn("smtp/start", mailFolder, StandIn.Listens))
            {
                TestEnvironment.PrepareRun(settings =>
                {
                    if (blockOffsiteCopy)
                    {
                        // A plain file cannot serve as the offsite folder, so the offsite copy
                        // fails.
                        var file = Path.Combine(TestEnvironment.NewFolder(), "a-file");
                        File.WriteAllText(file, "in the way");
                        settings["BackupOptions"]["OffsitePath"] = file;
                    }
                    settings["SmtpOptions"]["Server"] = "localhost";
                    settings["SmtpOptions"]["Port"] = smtp.Port;
                    settings["SmtpOptions"]["Recipients"] = new JArray(recipient);
                    settings["SmtpOptions"]["OnlyReportIfErrors"] = onlyReportIfErrors;
                });

                result = TestEnvironment.RunBackup();
            }
            // The mails are read after StandIn is disposed, which waits for the server process to
            // exit.
            return Directory.GetFiles(mailFolder).Select(File.ReadAllText).ToArray();
        }
    }
}
