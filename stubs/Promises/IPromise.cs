// Stand-in for the maker's promise package, CYDAVIK.Promises.V1.
using System;

namespace CYDAVIK.Promises.V1.Interfaces
{
    public interface IPromise : IPromiseBase
    {
        void Resolve();
        void Fail(Exception exception);
    }
}
