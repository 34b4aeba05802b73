/*
 * Keeps stopwatches by name in one static dictionary, and Stop logs the total elapsed
 * milliseconds.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Common;

namespace Utils
{
	/// <summary>
	/// Named stopwatches. Stop writes the elapsed time through Logger.Trace.
	/// </summary>
	public static class TimeProfile
	{
		static Dictionary<string, Stopwatch> watches_ = new Dictionary<string, Stopwatch>();

		public static void Clear(string name)
		{
			watches_.Remove(name);
		}

		public static void Start(string name)
		{
			if (!watches_.ContainsKey(name))
				watches_[name] = new Stopwatch();
			// Starting an existing watch resumes it, so the time adds up over repeated runs until
			// Clear removes the watch.
			watches_[name].Start();
		}

		public static void Stop(string name)
		{
			Stopwatch w;
			if (!watches_.TryGetValue(name, out w)) return;
			w.Stop();
			Logger.Trace(name + ": " + w.ElapsedMilliseconds + " ms");
		}
	}
}
