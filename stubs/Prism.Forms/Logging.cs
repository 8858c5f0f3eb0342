// Stand-in for Prism.Forms (Prism.Logging): ILoggerFacade, whose registered implementation writes each
// entry as one line to standard error.
using System;

namespace Prism.Logging
{
    public enum Category { Debug, Exception, Info, Warn }

    public enum Priority { None, High, Medium, Low }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }

    public class TextLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
            => Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} Prism {category} ({priority}): {message}");
    }
}
