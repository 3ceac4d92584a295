// Stand-in for the maker's promise package, CYDAVIK.Promises.V1.
using System;

namespace CYDAVIK.Promises.V1.Interfaces
{
    public interface IPromiseBase
    {
        void Then(Action onResolved);
        void Catch(Action<Exception> onFailed);
    }
}
