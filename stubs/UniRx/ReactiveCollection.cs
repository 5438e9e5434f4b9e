// Replacement for UniRx over System.Reactive: ReactiveCollection<T> with ObserveAdd and ObserveCountChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionAddEvent(int index, T value) { Index = index; Value = value; }
        public override string ToString() => "Index:" + Index + " Value:" + Value;
    }

    // After Add/Insert: the add event, then the count; after RemoveAt/Remove: the count; Clear sends 0 if it was not empty;
    // replacing an item sends nothing.
    public class ReactiveCollection<T> : Collection<T>
    {
        Subject<CollectionAddEvent<T>> collectionAdd;
        Subject<int> countChanged;

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection)) { }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            collectionAdd?.OnNext(new CollectionAddEvent<T>(index, item));
            countChanged?.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            countChanged?.OnNext(Count);
        }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            if (before > 0) countChanged?.OnNext(Count);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => collectionAdd ?? (collectionAdd = new Subject<CollectionAddEvent<T>>());

        // With notifyCurrentCount the count at subscribe time comes first.
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var subject = countChanged ?? (countChanged = new Subject<int>());
            if (!notifyCurrentCount) return subject;
            return Observable.Create<int>(o =>
            {
                o.OnNext(Count);
                return subject.Subscribe(o);
            });
        }
    }
}
