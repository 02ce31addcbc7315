/*
 * Logs service start and stop events and the process's resource usage. ServiceOnStart fires a
 * startup event, then a diagnostic event timing it, then a snapshot. ServiceOnStop snapshots,
 * fires a shutdown event, then purges RedSupportClient connections. ResourceSnapshot keeps static
 * state across calls: the first reports CPU as 0, and later ones report CPU since the previous
 * call.
 */
using System;
using System.Diagnostics;
using RedSupport1.Shared.StandardEnums;

namespace RedSupport1.Shared
{
	public static class RedSupportCommonEvents
	{
		public static void ServiceOnStart()
		{
			Stopwatch watch = new Stopwatch();
			watch.Reset();
			watch.Start();
			
			// Support startup
			new RedSupportEvent().OccurredInCaller()
				.Classify(EventLevel.Information, EventType.ComponentStartup)
				.SetText("Service startup (OnStart)")
				.Fire();


			// The elapsed time covers only building and firing the startup event.
			watch.Stop();
			new RedSupportEvent().OccurredInCaller()
				.Classify(EventLevel.Diagnostic, EventType.ComponentStartup)
				.SetText("RedSupportSpeed: Startup event took {0}ms", watch.ElapsedMilliseconds)
				.Fire();

			// Initial resource snapshot
			ResourceSnapshot();
		}

		public static void ServiceOnStop()
		{
			// Resource snapshot
			ResourceSnapshot();

			new RedSupportEvent().OccurredInCaller()
				.Classify(EventLevel.Information, EventType.ComponentShutdown)
				.SetText("Service shutdown (OnStop)")
				.Fire();


			// kill open connections to remote event logs
			RedSupportClient.PurgeGlobal();

		}
		/// <summary>
		/// Stays false until the first snapshot, since no baseline exists before it.
		/// </summary>
		private static bool snapped = false;
		static TimeSpan lastProcessorTime;
		static DateTime lastSnapshot;
		
		public static void ResourceSnapshot()
		{
			Process proc = Process.GetCurrentProcess();
			
			double cpu;
			try
			{
				// snapshot

				if (!snapped)
				{
					new RedSupportEvent()
						.OccurredInCaller()
						.Classify(EventLevel.Information, EventType.Configuration)
						.SetText(
							"ResourceSnapshot: CPU={3:0.000}% Allocated={0:0.0}MB, PhysicalUsed={1:0.0}MB, VMSize={2:0.0}MB",
							GC.GetTotalMemory(false)/1024.0/1024.0,
							proc.WorkingSet64/1024.0/1024.0,
							proc.VirtualMemorySize64/1024.0/1024.0,
							0
						)
						.Fire();
					snapped = true;
				}
				else
				{
					// CPU time used over wall time elapsed since the last snapshot, as a
					// percentage. For example, 500ms of CPU over 2000ms gives 25.
					cpu = 100*(proc.TotalProcessorTime.Subtract(lastProcessorTime).TotalMilliseconds)/(DateTime.Now.Subtract(lastSnapshot).TotalMilliseconds);
					new RedSupportEvent()
						.OccurredInCaller()
						.Classify(EventLevel.Information, EventType.Configuration)
						.SetText(
							"ResourceSnapshot: CPU={3:0.000}% Allocated={0:0.0}MB, PhysicalUsed={1:0.0}MB, VMSize={2:0.0}MB",
							GC.GetTotalMemory(false)/1024.0/1024.0,
							proc.WorkingSet64/1024.0/1024.0,
							proc.VirtualMemorySize64/1024.0/1024.0,
							cpu
						)
						.Fire();
				}

				
				
				// reset counters
				lastSnapshot = DateTime.Now;
				// This baseline is updated on every call, so each reading covers only the latest
				// interval.
				lastProcessorTime = proc.TotalProcessorTime;
			}
			finally
			{
				// Releases this call's Process object even if firing an event throws.
				if (proc != null)
					proc.Dispose();
			}
		}
	}
}
