// Stand-in for the maker's log package, CYDAVIK.LogServices.
using System;

namespace CYDAVIK.LogServices.Interfaces.V1.Interfaces
{
    public interface ILogService
    {
        void InfoFormat(string format, params object[] args);
        void Fatal(string message, Exception exception);
    }
}
