/*
 * Quartz job that, when fired, takes the FiscalServerEventHandler stored under "EventHandler" in
 * the scheduler context and raises its OnUnblock callback, if set, on a thread-pool task.
 */
#nullable enable
using Quartz;
using System;
using System.Threading.Tasks;

namespace AltaLia.EReceipt.Classes
{
	/// <summary>
	/// quartz job.
	/// </summary>
	public class UnblockOfflineModeJob : IJob
	{
		public Task Execute(IJobExecutionContext context)
		{
			var schedulerContext = context.Scheduler.Context;

			FiscalServerEventHandler eventHandler = (FiscalServerEventHandler)schedulerContext.Get("EventHandler");

			return Task.Run(() => { eventHandler.OnUnblock?.Invoke(); });
		}
	}
}
