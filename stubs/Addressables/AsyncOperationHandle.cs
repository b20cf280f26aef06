// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Addressables package): operation
// handles that complete one frame after they are started (see Addressables), then call Completed.
// A handle is an IEnumerator, so a coroutine can yield it until it is done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    // The shared state behind the handles (a handle is a struct in Unity).
    internal sealed class AddressableOperation
    {
        static readonly List<AddressableOperation> pending = new List<AddressableOperation>();
        readonly List<(Delegate key, Action run)> completed = new List<(Delegate, Action)>();
        Action runner;
        int startFrame;

        public object Result;
        public AsyncOperationStatus Status;
        public bool IsDone;
        public bool Released;

        static AddressableOperation()
        {
            EngineLoop.ResetHooks += pending.Clear;
        }

        // Runs runner in the first frame after this one, after Update.
        public void Schedule(Action runner)
        {
            this.runner = runner;
            startFrame = Time.frameCount;
            pending.Add(this);
            EngineLoop.Defer(Tick);
        }

        void Tick()
        {
            if (!pending.Contains(this))
                return;
            if (Time.frameCount == startFrame)
                EngineLoop.Defer(Tick);
            else
                CompleteNow();
        }

        public void CompleteNow()
        {
            if (pending.Remove(this) && !Released)
                runner();
        }

        public void Cancel() => pending.Remove(this);

        public void Finish(object result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
            IsDone = true;
            var handlers = completed.ToArray();
            completed.Clear();
            foreach (var (_, run) in handlers)
                Run(run);
        }

        public void AddCompleted(Delegate key, Action run)
        {
            if (IsDone)
                Run(run);
            else
                completed.Add((key, run));
        }

        public void RemoveCompleted(Delegate key)
        {
            int i = completed.FindLastIndex(c => Equals(c.key, key));
            if (i >= 0)
                completed.RemoveAt(i);
        }

        static void Run(Action run)
        {
            try
            {
                run();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Unlike the package's handle, this one lacks Status, Result, Completed and WaitForCompletion.
    /// </summary>
    public struct AsyncOperationHandle : IEnumerator
    {
        internal readonly AddressableOperation op;

        internal AsyncOperationHandle(AddressableOperation op)
        {
            this.op = op;
        }

        public bool IsDone => !IsValid() || op.IsDone;

        public bool IsValid() => op != null && !op.Released;

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public override bool Equals(object obj) => obj is AsyncOperationHandle h && ReferenceEquals(op, h.op);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// The package's handle also has WaitForCompletion, PercentComplete, Task and
    /// OperationException; this one does not.
    /// </summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly AddressableOperation op;

        internal AsyncOperationHandle(AddressableOperation op)
        {
            this.op = op;
        }

        AddressableOperation Op => IsValid() ? op : throw new Exception("Attempting to use an invalid operation handle");

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                var o = Op;
                // If the operation is already done, the handler runs at once, inside the add; the
                // package defers it to its next update.
                o.AddCompleted(value, () => value(new AsyncOperationHandle<TObject>(o)));
            }
            // Removing from an invalid handle is ignored here, while the package throws, as it
            // does on add.
            remove => op?.RemoveCompleted(value);
        }

        public AsyncOperationStatus Status => Op.Status;
        public TObject Result => Op.Result is TObject result ? result : default;
        public bool IsDone => !IsValid() || op.IsDone;

        public bool IsValid() => op != null && !op.Released;

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle(handle.op);

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }

        public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && ReferenceEquals(op, h.op);
        public override int GetHashCode() => op?.GetHashCode() ?? 0;
    }
}
