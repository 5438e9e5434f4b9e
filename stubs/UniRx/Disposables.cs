// Replacement for UniRx over System.Reactive: UniRx.BooleanDisposable.
using System;

namespace UniRx
{
    public sealed class BooleanDisposable : IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { IsDisposed = true; }
    }
}
