using System.Collections.Generic;
using System.Diagnostics;

namespace Numerics
{
	// ProcessTimer class
	// mesure la durée des étapes de traitement
	internal sealed class ProcessTimer
	{
		private Stopwatch stopwatch;

		// durées enregistrées en millisecondes
		private List<long> elapsedMilliseconds;

		// durées enregistrées en ticks
		private List<long> elapsedTicks;

		private string name;

		// constructor
		public ProcessTimer(string name)
		{
			this.name = name;
			stopwatch = new Stopwatch();
			elapsedMilliseconds = new List<long>();
			elapsedTicks = new List<long>();
		}

		/// <summary>
		/// These instances are static, so every caller that uses one records into the same lists.
		/// </summary>
		public static ProcessTimer CompleteTimer = new ProcessTimer("timer1 : process complet");
		public static ProcessTimer ConfigTimer = new ProcessTimer("timer2 : process config seulement");
		public static ProcessTimer InputChannelTimer = new ProcessTimer("timer3 : process inputchannel");

		public void Start()
		{
			stopwatch.Start();
		}

		public void StopAndRecord()
		{
			stopwatch.Stop();
			// ElapsedMilliseconds truncates to whole milliseconds. Ticks keep the finer value, in
			// Stopwatch.Frequency units rather than 100 ns.
			elapsedMilliseconds.Add(stopwatch.ElapsedMilliseconds);
			elapsedTicks.Add(stopwatch.ElapsedTicks);
			// Reset makes each record cover only one Start-to-StopAndRecord interval.
			stopwatch.Reset();
		}

	}  // class ProcessTimer


}  // namespace Numerics
