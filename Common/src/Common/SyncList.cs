using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// A BindingList whose ListChanged events run on the thread of its owner (the main form), so
    /// grids bound to it may be updated from any thread, such as the communication and script
    /// threads that set simulator variables. Items that implement INotifyPropertyChanged raise
    /// ItemChanged with the changed property's descriptor.
    /// </summary>
    public class SyncList<T> : BindingList<T>
    {
        private readonly ISynchronizeInvoke mOwner;

        /// <summary>
        /// Without an owner the events are raised on the calling thread; Json.NET builds lists
        /// this way when it reads them back.
        /// </summary>
        public SyncList()
        {
        }

        public SyncList(ISynchronizeInvoke owner)
        {
            mOwner = owner;
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // Invoke waits for the owner, so each event is handled before the list changes again
            // and the index it carries stays valid.
            if ((mOwner != null) && mOwner.InvokeRequired)
            {
                mOwner.Invoke((System.Action)(() => base.OnListChanged(e)), null);
            }
            else
            {
                base.OnListChanged(e);
            }
        }
    }
}
