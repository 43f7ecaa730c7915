using System;
using System.Threading.Tasks;
using ZenlaTec.Infra.Hurricane.Backup.Models;

namespace ZenlaTec.Infra.Hurricane.Backup.Services
{
    /// <summary>
    /// Gathers one kind of data and hands it to every backup store.
    /// </summary>
    public interface IBackupProvider : IDisposable
    {
        Task<IBackupResult> DoBackupAsync();
    }
}
