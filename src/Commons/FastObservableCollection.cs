/*
 * Raises collection and property change notifications on the synchronization context captured when
 * the collection is constructed, so handlers on that thread see changes made from worker threads.
 * With no captured context, notifications fire on whichever thread made the change.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Welbetor.VZeroSettings.Commons
{
    /// <summary>
    /// 別スレッドから変更されても、変更通知を作成したスレッド(UIスレッド)で発行するObservableCollection
    /// </summary>
    public class FastObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary> 作成したスレッドのコンテキスト (UIスレッドからのSendはその場で実行される) </summary>
        private readonly SynchronizationContext mContext = SynchronizationContext.Current;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Send blocks the modifying thread until the handlers have run, so its next change
            // cannot start before the previous notification is delivered.
            if (mContext == null)
                base.OnCollectionChanged(e);
            else
                mContext.Send(_ => base.OnCollectionChanged(e), null);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (mContext == null)
                base.OnPropertyChanged(e);
            else
                mContext.Send(_ => base.OnPropertyChanged(e), null);
        }
    }
}
