/*
 * Raises collection and property notifications on the synchronization context that was current
 * when the collection was created, so worker threads can modify a collection bound on the UI
 * thread.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace ControllerLib.Business.Model
{
    /// <summary>
    /// 可由工作线程修改的 ObservableCollection：事件在创建时的同步上下文（界面线程）上引发
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The context is captured at construction; if it was null, events are raised directly
            // on the calling thread. Send blocks the worker until the context's thread has handled
            // the event.
            if (context == null || SynchronizationContext.Current == context)
                base.OnCollectionChanged(e);
            else
                context.Send(_ => base.OnCollectionChanged(e), null);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (context == null || SynchronizationContext.Current == context)
                base.OnPropertyChanged(e);
            else
                context.Send(_ => base.OnPropertyChanged(e), null);
        }
    }
}
