// Stand-in for the maker's promise package, CYDAVIK.Promises.V1: a promise with no value.
using System;
using CYDAVIK.Promises.V1.Interfaces;

namespace CYDAVIK.Promises.V1.Core
{
    public class Promise : Promise<bool>, IPromise
    {
        public void Then(Action onResolved)
        {
            Then(_ => onResolved());
        }

        public void Resolve()
        {
            Resolve(true);
        }
    }
}
