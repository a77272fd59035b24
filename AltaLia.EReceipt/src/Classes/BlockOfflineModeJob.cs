/*
 * Quartz job that, when its trigger fires, takes the shared FiscalServerEventHandler stored under
 * "EventHandler" in the scheduler context and raises OnBlock, if set, on a thread-pool task.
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
	internal class BlockOfflineModeJob : IJob
	{
		public Task Execute(IJobExecutionContext context)
		{
			var schedulerContext = context.Scheduler.Context;

			FiscalServerEventHandler eventHandler = (FiscalServerEventHandler)schedulerContext.Get("EventHandler");

			return Task.Run(() => { eventHandler.OnBlock?.Invoke(); });
		}
	}
}
