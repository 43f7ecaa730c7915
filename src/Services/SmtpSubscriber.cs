/*
 * Emails a summary of a backup result to the configured recipients over SMTP with SSL. Notify
 * returns without sending when every recipient ends in "example.com", or when OnlyReportIfErrors
 * is set and the result holds no exceptions. Otherwise it decrypts the password and builds a
 * message listing the status, byte total, message and each exception message, then sends it. Send
 * failures are logged and not thrown back to the publisher.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ZenlaTec.Infra.Hurricane.Backup.Enums;
using ZenlaTec.Infra.Hurricane.Backup.Extensions;
using ZenlaTec.Infra.Hurricane.Backup.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    public class SmtpSubscriber : INotificationSubscriber
    {
        private readonly ILogger<SmtpSubscriber> _logger;
        private readonly SmtpOptions _options;

        public SmtpSubscriber(ILoggerFactory loggerFactory, IOptions<SmtpOptions> options)
        {
            _logger = loggerFactory.CreateLogger<SmtpSubscriber>();
            _options = options.Value;
        }

        public async Task Notify(IBackupResult backupResult)
        {
            _logger.LogTrace($"Notifing {nameof(SmtpSubscriber)}");

            // All returns true for an empty list, so having no recipients also returns here.
            if (_options.Recipients.All(recipient => recipient.EndsWith("example.com")))
                return;
            if (_options.Recipients.Any())
            {
                // With OnlyReportIfErrors set, no mail is sent unless exceptions were collected,
                // whatever BackupStatus says.
                if (_options.OnlyReportIfErrors && !backupResult.Exceptions.Any()) 
                    return;

                // The decrypted out value becomes the password of the network credential below.
                _options.Password.TryDecrypt(out var password);

                try
                {
                    using (var smtp = new SmtpClient(_options.Server, _options.Port))
                    {
                        smtp.EnableSsl = true;
                        smtp.Credentials = new NetworkCredential(_options.UserName, password);
                        smtp.SendCompleted += (object o, AsyncCompletedEventArgs s) =>
                        {
                            _logger.LogInformation($"Email message sent {s.Error?.Message}");
                        };

                        using (var msg = new MailMessage())
                        {
                            // MailAddress throws FormatException for a malformed address; the
                            // general catch below logs it, and no mail is sent.
                            var recipients = _options.Recipients.Select(to => new MailAddress(to));
                            msg.From = new MailAddress(_options.From);
                            foreach (var recipient in recipients)
                                msg.To.Add(recipient);
                            // A Warning result on machine SERVER01 gives the subject "Warning: HMS
                            // Backup Completed on SERVER01".
                            msg.Subject = $"{backupResult.BackupStatus}: HMS Backup Completed on {Environment.MachineName}";

                            var builder = new StringBuilder();
                            builder.AppendLine($"Backup Result: {backupResult.BackupStatus}");
                            builder.AppendLine($"Total Bytes: {backupResult.TotalBytes}");
                            builder.AppendLine($"Message: {backupResult.Message}");
                            builder.AppendLine("Errors: ");

                            foreach (var e in backupResult.Exceptions)
                                builder.AppendLine(e.Message);
                            msg.Body = builder.ToString();

                            await smtp.SendMailAsync(msg);
                            _logger.LogTrace($"End {nameof(Notify)}");
                        }
                    }
                }
                catch (SmtpFailedRecipientsException ex)
                {
                    foreach (var fe in ex.InnerExceptions)
                        _logger.LogWarning($"Failed sending email to recipient: {fe.FailedRecipient}");
                }
                catch (SmtpException ex)
                {
                    _logger.LogError(500, ex, ex.Message);
                }
                catch (Exception ex)
                {
                    _logger.LogError(500, ex, ex.Message);
                }
            }
        }
    }
}
