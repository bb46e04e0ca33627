using System;

namespace TorvoTro.OFE
{
	/// <summary>
	/// Writes the engine's log to the console, one line a message, marked by its kind.
	/// </summary>
	public static class Debug
	{
		/// <summary>
		/// Logs a plain message.
		/// </summary>
		public static void Log(string message)
		{
			Console.WriteLine("[OFE] " + message);
		}

		/// <summary>
		/// Logs a step that succeeded.
		/// </summary>
		public static void LogSuccess(string message)
		{
			Console.WriteLine("[OFE] [ OK ] " + message);
		}

		/// <summary>
		/// Logs a step that failed.
		/// </summary>
		public static void LogFailure(string message)
		{
			Console.WriteLine("[OFE] [FAIL] " + message);
		}

		/// <summary>
		/// Logs a note worth a reader's attention.
		/// </summary>
		public static void LogNote(string message)
		{
			Console.WriteLine("[OFE] [NOTE] " + message);
		}
	}
}
