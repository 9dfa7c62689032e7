/*
 * Holds the simulator's name/value variables in a list that announces additions and clears through
 * OnAdd. It also re-raises each item's property changes as its own PropertyChanged, so one
 * subscription follows edits to any variable in the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// This is a generic list implementation, that invokes events
    /// upon addition of new elements.
    /// </summary>
    public class SimulatorVariables : EventList
    {
    }

    /// <summary>
    /// Add and Clear are hidden with new rather than overridden, so they run only when called
    /// through an EventList or SimulatorVariables reference. Calls made through a
    /// List&lt;AutoResponseStaticVariable&gt; reference skip the events.
    /// </summary>
    public class EventList :  List<AutoResponseStaticVariable>, INotifyPropertyChanged
    {
        public event EventHandler OnAdd;

        /// <summary>
        /// The item is hooked up before the event fires, so OnAdd handlers see a list whose items
        /// already forward their changes.
        /// </summary>
        public new void Add(AutoResponseStaticVariable item)
        {
            item.PropertyChanged += item_PropertyChanged;
            base.Add(item);
            if (OnAdd != null)
                OnAdd(this, null);
        }

        public new void Clear()
        {
            // The removed items stop forwarding their edits to the list.
            foreach (AutoResponseStaticVariable item in this)
                item.PropertyChanged -= item_PropertyChanged;
            // OnAdd also fires after a clear, with null event args, so handlers have to re-read
            // the list rather than expect a new item.
            base.Clear();
            if (OnAdd != null)
                OnAdd(this, null);
        }
        /// <summary>
        /// Forwards the item's property name but replaces the sender with the list, so handlers
        /// cannot tell which item changed from the sender.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Dynamic List holder and control
    /// </summary>
    [Serializable]
    public class AutoResponseStaticVariable : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// Name and Value start empty rather than null.
        /// </summary>
        public AutoResponseStaticVariable()
        {
            _Name = "";
            _Value = "";
        }

        public AutoResponseStaticVariable(AutoResponseStaticVariable o) //Copy constructor
        {
            _Name = o.Name;
            _Value = o.Value;
        }
        #endregion

        #region Properties
        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                // Every assignment raises a notification, even when the new value equals the old
                // one.
                _Name = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        private string _Value;

        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
