namespace ZenlaTec.Infra.Hurricane.Backup.Models
{
    /// <summary>
    /// The SmtpOptions section of appsettings.json. Password may be stored encrypted.
    /// </summary>
    public class SmtpOptions
    {
        public string From { get; set; }
        public string[] Recipients { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool OnlyReportIfErrors { get; set; }
    }
}
