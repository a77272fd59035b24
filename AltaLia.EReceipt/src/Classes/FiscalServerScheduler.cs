/*
 * Drives offline-mode limits through an in-memory Quartz scheduler: one cron job raises OnBlock at
 * a chosen time, and a monthly job raises OnUnblock. Start builds the scheduler and stores the
 * shared FiscalServerEventHandler in its context, where both jobs look it up. Each scheduling
 * method starts the scheduler on first use and deletes its own earlier job before adding the new
 * one, so at most one job of each kind is pending.
 */
#nullable enable
using AltaLia.Prro.Core.Services;
using Microsoft.Extensions.Logging;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Classes
{
	public class FiscalServerScheduler : IOfflineModeScheduler
	{
		/// <summary>
		/// With the RAM job store, scheduled jobs live only in process memory, so nothing scheduled
		/// survives the process.
		/// </summary>
		private readonly NameValueCollection _properties = new()
		{
			{ "quartz.serializer.type", "json" },
			{ "quartz.jobStore.type", "Quartz.Simpl.RAMJobStore, Quartz" },
			{ "quartz.threadPool.threadCount", "3" },
			{ "quartz.scheduler.instanceName", "FiscalServerQuartz" }
		};
		
		private readonly ILogger? _logger;
		private const string _blockOfflineModeJobId = "BlockOfflineMode";
		private readonly string _blockOfflineModeJobGroup = "BlockOfflineModeGroup";
		private const string _unblockOfflineModePerMonthJobId = "UnblockOfflineModePerMonth";
		private readonly string _unblockOfflineModePerMonthJobGroup = "UnblockOfflineModePerMonthGroup";
		/// <summary>
		/// This same instance is put into the scheduler context, so callbacks set through OnBlock
		/// or OnUnblock reach the jobs even after Start.
		/// </summary>
		private readonly FiscalServerEventHandler _eventHandler;
		private IScheduler? _scheduler;
		
		public FiscalServerScheduler(ILogger? logger, FiscalServerEventHandler eventHandler)
		{
			_logger = logger;
			_eventHandler = eventHandler;
		}
		
		public bool IsStarted => _scheduler?.IsStarted ?? false;

		public Action? OnBlock { get => _eventHandler.OnBlock; set => _eventHandler.OnBlock = value; }
		public Action? OnUnblock { get => _eventHandler.OnUnblock; set => _eventHandler.OnUnblock = value; }

		/// <summary>
		/// Shutdown(false) does not wait for running jobs to finish. Nothing happens if Start never
		/// ran.
		/// </summary>
		public void Dispose() => _scheduler?.Shutdown(false).Wait();

		public async Task Start()
		{
			ISchedulerFactory schedulerFactory = new StdSchedulerFactory(_properties);
			_scheduler = await schedulerFactory.GetScheduler();

			await _scheduler.Start();
			// The key must match the one both job classes read with Get("EventHandler").
			_scheduler.Context.Put("EventHandler", _eventHandler);
		}

		public async Task ScheduleBlockOfflineMode(DateTime atTime)
		{
			try
			{
				if (!IsStarted)
					await Start();
				// Job keys are fixed, so any earlier pending block job is deleted first; Quartz
				// rejects scheduling a job key that already exists.
				await RemoveScheduledJob(_blockOfflineModeJobId, _blockOfflineModeJobGroup);

				var job = JobBuilder.Create<BlockOfflineModeJob>()
					.WithIdentity(_blockOfflineModeJobId, _blockOfflineModeJobGroup)
					.Build();

				// Cron fields are the second, minute, hour, day and month of atTime, in any year:
				// 14:05:09 on 3 March gives "9 5 14 3 3 ? *".
				var trigger = TriggerBuilder.Create()
					.WithIdentity("BlockOfflineModeTrigger", _blockOfflineModeJobGroup)
					.WithCronSchedule($"{atTime:s m H d M} ? *")
					.ForJob(job)
					.Build();

				await _scheduler.ScheduleJob(job, trigger);
			}
			catch (Exception e)
			{
				// Failures, including a failed Start, are only logged; the returned task still
				// completes normally.
				_logger?.LogError(e, e.Message);
			}
		}

		/// <summary>
		/// Blocks the offline mode begun at the given time when its time runs out: the session's
		/// limit, or what is left of the month's when that is less.
		/// </summary>
		public Task ScheduleBlockOfflineMode(DateTime offlineBeganAt, long offlineMinutesThisMonth) =>
			ScheduleBlockOfflineMode(offlineBeganAt.AddMinutes(Math.Min(ConstantVariables.MaxDurationOfflinesSessionAtOnceInHours * 60,
				ConstantVariables.MaxDurationOfflinesSessionByMonthInHours * 60 - offlineMinutesThisMonth)));

		public async Task ScheduleUnlockOfflineModePerMonth()
		{
			try
			{
				if (!IsStarted)
					await Start();
				await RemoveScheduledJob(_unblockOfflineModePerMonthJobId, _unblockOfflineModePerMonthJobGroup);

				var job = JobBuilder.Create<UnblockOfflineModeJob>()
					.WithIdentity(_unblockOfflineModePerMonthJobId, _unblockOfflineModePerMonthJobGroup)
					.Build();

				var trigger = TriggerBuilder.Create()
					.WithIdentity("UnblockOfflineModePerMonthTrigger", _unblockOfflineModePerMonthJobGroup)
					.WithCronSchedule($"0 0 0 1 1/1 ? *")
					.ForJob(job)
					.Build();

				await _scheduler.ScheduleJob(job, trigger);
			}
			catch (Exception e)
			{
				_logger?.LogError(e, e.Message);
			}
		}

		/// <summary>
		/// Needs a scheduler from Start. Deleting a job also removes its triggers.
		/// </summary>
		private Task RemoveScheduledJob(string jobId, string groupName)
		{
			var jobKey = new JobKey(jobId, groupName);
			return _scheduler.DeleteJob(jobKey);
		}

		/// <summary>
		/// Unlike the scheduling methods, this method does not catch errors, so they reach the
		/// caller.
		/// </summary>
		public async Task RemoveScheduledJobs()
		{
			if (!IsStarted)
				await Start();
			
			await RemoveScheduledJob(_blockOfflineModeJobId, _blockOfflineModeJobGroup);
			await RemoveScheduledJob(_unblockOfflineModePerMonthJobId, _unblockOfflineModePerMonthJobGroup);
		}
	}
}
