/*
 * Logging contract: Info and Error take format arguments, while the Ex variants take an exception
 * with the message.
 */
using System;

namespace IxneVia.Client.CommonUtils.Logging
{
	public interface ILogger
	{
		void LogInfo(string message, params object[] args);
		void LogWarning(string message);
		void LogWarningEx(string message, Exception ex);
		void LogError(string message, params object[] args);
		void LogErrorEx(string message, Exception ex);
	}
}
