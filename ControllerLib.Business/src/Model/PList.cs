/*
 * Wraps a List behind a single lock, raises an event after each Add and when a RemoveAll empties
 * the list, and enumerates a copied array rather than the live list.
 */
using ControllerLib.Business.Event;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 工单列表（线程安全，枚举的是快照）
    /// 新增后引发 OnInsert；删除后列表为空时引发 OnDeleteALL（Clear 不引发）
    /// </summary>
    public class PList<T> : IEnumerable<T>
    {
        private readonly List<T> list = new List<T>();

        public event EventHandler OnDeleteALL;
        public event EventHandler<NListEventArgs<T>> OnInsert;

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        public T this[int index]
        {
            get { lock (list) return list[index]; }
        }

        public void Add(T item)
        {
            lock (list) list.Add(item);
            // Raised after the lock is released, so handlers don't run while the list is locked.
            OnInsert?.Invoke(this, new NListEventArgs<T>());
        }

        public void Clear()
        {
            lock (list) list.Clear();
        }

        public int RemoveAll(Predicate<T> match)
        {
            int removed;
            bool empty;
            lock (list)
            {
                removed = list.RemoveAll(match);
                empty = list.Count == 0;
            }
            // Fires only when this call removed something and left the list empty; e.g. removing
            // the last 2 of 2 items fires, while calling on an already empty list removes 0 and
            // does not.
            if (removed > 0 && empty)
                OnDeleteALL?.Invoke(this, EventArgs.Empty);
            return removed;
        }

        public void ForEach(Action<T> action)
        {
            foreach (T item in this)
                action(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // ToArray takes a snapshot under the lock, so ForEach and foreach see a fixed copy and
            // the action may Add or Remove without breaking the enumeration.
            lock (list) return ((IEnumerable<T>)list.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
