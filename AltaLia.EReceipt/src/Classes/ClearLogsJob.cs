/*
 * Quartz job that deletes old log files from Logs/first_instance under the application base
 * directory. The retention period in days is read once in the constructor. Each run removes the
 * top-level files whose creation time plus that period is already in the past.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Quartz;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Classes
{
    /// <summary>
    /// Quartz will not start this job while another run under the same key is still in progress.
    /// </summary>
    [DisallowConcurrentExecution]
    public class ClearLogsJob : IJob
    {
        private readonly ILogger<ClearLogsJob> _logger;
        private readonly IConfiguration _configuration;
        private readonly int _backUpSavePeriod;
        private readonly string _folderPath;
        public static readonly JobKey Key = JobKey.Create(nameof(ClearLogsJob));

        public ClearLogsJob(IConfiguration configuration, ILogger<ClearLogsJob> logger)
        {
            _configuration = configuration;
            _logger = logger;
            // Convert.ToInt32 turns a missing value into 0, so every file created before now
            // becomes eligible.
            _backUpSavePeriod = Convert.ToInt32(configuration.GetSection("DeleteLogs:BackUpSavePeriod").Value);

            _folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "first_instance");
        }

        public async Task Execute(IJobExecutionContext context)
        {
            if (!Directory.Exists(_folderPath)) return;

            // With a period of 7, a file created 10 days ago gives creation + 7 = 3 days ago,
            // which is earlier than now, so it is deleted.
            var logsFileInfo = new DirectoryInfo(_folderPath).GetFiles().Where(x => x.CreationTime.AddDays(_backUpSavePeriod) < DateTime.Now);

            foreach (var fileSystemInfo in logsFileInfo)
            {
                try
                {
                    File.Delete(fileSystemInfo.FullName);
                }
                catch (Exception e)
                {
                    // A failed delete is logged, and the loop moves on to the next file.
                    _logger.LogError(e, "Error deleting old log file: {FullName}", fileSystemInfo.FullName);
                }
            }

        }
    }
}
