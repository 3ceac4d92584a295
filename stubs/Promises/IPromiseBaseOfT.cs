// Stand-in for the maker's promise package, CYDAVIK.Promises.V1.
using System;

namespace CYDAVIK.Promises.V1.Interfaces
{
    public interface IPromiseBase<T>
    {
        void Then(Action<T> onResolved);
        void Catch(Action<Exception> onFailed);
    }
}
