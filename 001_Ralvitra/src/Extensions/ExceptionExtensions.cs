/*
 * Builds a one-line debug string from an exception, holding the caller type's full name, the
 * message and the stack trace.
 */
using System;

namespace Ralvitra.Extensions
{
	public static class ExceptionExtensions
	{
		public static string ToFormattedDebugMessage(this Exception ex, object callingClass)
		{
			// GetType gives the runtime type, so a subclass caller reports its own name.
			return string.Format("EXCEPTION: {0}: {1}  |  {2}", callingClass.GetType().FullName,
				ex.Message, ex.StackTrace);
		}

		public static string ToFormattedDebugMessage(this Exception ex, Type callingClassType)
		{
			return string.Format("EXCEPTION: {0}: {1}  |  {2}", callingClassType.FullName,
				ex.Message, ex.StackTrace);
		}

		public static void WriteFormattedMessageToDebugConsole(this Exception ex, object callingClass)
		{
		}

		public static void WriteFormattedMessageToDebugConsole(this Exception ex, Type callingClassType)
		{
		}
	}
}
