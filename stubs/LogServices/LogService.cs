// Stand-in for the maker's log package, CYDAVIK.LogServices: writes each line to the console.
using System;
using CYDAVIK.LogServices.Interfaces.V1.Interfaces;

namespace CYDAVIK.LogServices.V1.Core
{
    public class LogService : ILogService
    {
        public void InfoFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Fatal(string message, Exception exception)
        {
            Console.WriteLine("FATAL {0} {1}", message, exception.Message);
        }
    }
}
