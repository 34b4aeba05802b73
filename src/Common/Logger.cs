using System;

namespace Common
{
	/// <summary>
	/// Writes each message as one line to standard error.
	/// </summary>
	public static class Logger
	{
		public static void Trace(string message)
		{
			Console.Error.WriteLine(message);
		}

		public static void Log(string message)
		{
			Console.Error.WriteLine(message);
		}
	}
}
