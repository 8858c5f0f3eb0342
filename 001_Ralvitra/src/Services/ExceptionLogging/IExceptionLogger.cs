/*
 * Contract for recording exceptions and exporting the collected logs.
 */
using System;

namespace Ralvitra.Services.ExceptionLogging
{
    public interface IExceptionLogger
    {
        void ExportLogs();
        void LogException(Exception e);
    }
}
