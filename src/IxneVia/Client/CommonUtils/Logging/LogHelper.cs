using System;

namespace IxneVia.Client.CommonUtils.Logging
{
	/// <summary>
	/// Hands out the logger, which writes each entry as one line with its level on standard error.
	/// </summary>
	public static class LogHelper
	{
		private static readonly ILogger s_Logger = new StdErrLogger();

		public static ILogger GetLogger()
		{
			return s_Logger;
		}

		private class StdErrLogger : ILogger
		{
			public void LogInfo(string message, params object[] args) => Write("INFO", message, args);
			public void LogWarning(string message) => Write("WARN", message);
			public void LogWarningEx(string message, Exception ex) => Write("WARN", $"{message}: {ex?.Message}");
			public void LogError(string message, params object[] args) => Write("ERROR", message, args);
			public void LogErrorEx(string message, Exception ex) => Write("ERROR", $"{message}: {ex?.Message}");

			/// <summary>
			/// Formats only when arguments are given, since messages built with $"..." may hold braces.
			/// </summary>
			private static void Write(string level, string message, params object[] args)
			{
				string text = args != null && args.Length > 0 ? string.Format(message, args) : message;
				Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {text}");
			}
		}
	}
}
