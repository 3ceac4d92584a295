// Stand-in for the maker's promise package, CYDAVIK.Promises.V1.
// Keeps its outcome: a callback given before it settles runs when it settles, one given after runs at once.
using System;
using System.Collections.Generic;
using CYDAVIK.Promises.V1.Interfaces;

namespace CYDAVIK.Promises.V1.Core
{
    public class Promise<T> : IPromiseBase<T>
    {
        private readonly List<Action<T>> _onResolved = new List<Action<T>>();
        private readonly List<Action<Exception>> _onFailed = new List<Action<Exception>>();
        private bool _isResolved;
        private T _value;
        private Exception _exception;

        public void Then(Action<T> onResolved)
        {
            if (_isResolved)
            {
                onResolved(_value);
            }
            else if (_exception == null)
            {
                _onResolved.Add(onResolved);
            }
        }

        public void Catch(Action<Exception> onFailed)
        {
            if (_exception != null)
            {
                onFailed(_exception);
            }
            else if (!_isResolved)
            {
                _onFailed.Add(onFailed);
            }
        }

        public void Resolve(T value)
        {
            if (_isResolved || _exception != null) return;
            _isResolved = true;
            _value = value;
            _onResolved.ForEach(onResolved => onResolved(value));
        }

        public void Fail(Exception exception)
        {
            if (_isResolved || _exception != null) return;
            _exception = exception;
            _onFailed.ForEach(onFailed => onFailed(exception));
        }
    }
}
