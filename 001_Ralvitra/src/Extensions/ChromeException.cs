/*
 * Exception type that carries no message or data of its own.
 */
using System;

namespace Ralvitra.Extensions
{
	public class ChromeException : Exception
	{
		public ChromeException()
		{
		}
	}
}
