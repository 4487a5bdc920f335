// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Unity's Addressables package, not rebuilt): every operation is complete when it is handed out.
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle
    {
        readonly bool valid;
        readonly object result;

        internal AsyncOperationHandle(object result, bool valid)
        {
            this.valid = valid;
            this.result = result;
        }

        public bool IsValid() => valid;

        public object WaitForCompletion() => result;
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly bool valid;

        internal AsyncOperationHandle(TObject result, bool found)
        {
            valid = true;
            Result = result;
            Status = found ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public bool IsDone => valid;

        public bool IsValid() => valid;

        public TObject WaitForCompletion() => Result;

        object IEnumerator.Current => null;
        /// <summary>
        /// MoveNext returns false at once, so a coroutine that yields this handle goes on without
        /// waiting, which fits an operation that is already done.
        /// </summary>
        bool IEnumerator.MoveNext() => false;
        void IEnumerator.Reset()
        {
        }
    }
}
