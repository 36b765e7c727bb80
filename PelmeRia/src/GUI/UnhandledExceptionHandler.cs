/*
 * Receives uncaught Java thread exceptions, installed by ActivityBase as the default handler, and
 * records each in both session loggers.
 */
using System;
using CytaRix.Logging;
using PelmeRia.General;

namespace PelmeRia.GUI
{
	public class UnhandledExceptionHandler : Java.Lang.Object, Java.Lang.Thread.IUncaughtExceptionHandler
	{
		public void UncaughtException (Java.Lang.Thread thread, Java.Lang.Throwable ex)
		{
			// Only the Throwable's message and inner exception are carried into the new Exception.
			Session.Logger.LogException (LogSeverity.Critical, "Java, UncaughtException", new Exception (ex.Message, ex.InnerException));
            Session.CrashLogger.LogUnhandledException(new Exception(ex.Message, ex.InnerException));
        }
	}
}
