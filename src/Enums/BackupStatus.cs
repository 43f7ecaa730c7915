namespace ZenlaTec.Infra.Hurricane.Backup.Enums
{
    /// <summary>
    /// How a backup run ended; a run starts as Success and is lowered by what goes wrong.
    /// </summary>
    public enum BackupStatus
    {
        Success,
        Warning,
        Error
    }
}
