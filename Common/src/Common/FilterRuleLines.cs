/*
 * Defines the editable packet-filter table: a bindable list of rules, each with a pattern, a match
 * mode, the directions it applies to and a disable flag. Every setter raises PropertyChanged with
 * the property's name so bound grids can refresh. Deep copies go through ModelCloner, which calls
 * the copy constructors here.
 */
using System;
using System.ComponentModel;

namespace Common
{
    // the filter mode, whitelist or blacklist

    public enum FilterSystemMode
    {
        Whitelist,
        Blacklist
    };

    /// <summary>
    /// Handlers get the whitelist or blacklist mode together with the full rule list.
    /// </summary>
    public delegate void FilterRuleLinesUpdatedEventArgs(object sender, FilterSystemMode filterMode,
        FilterRuleLines filterRuleLines);

    // filter rule lines
    [Serializable]
    public class FilterRuleLines : BindingList<FilterRuleLine>
    {
        /// <summary>
        /// Types that ModelCloner does not list throw NotSupportedException.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            return ModelCloner.Clone(obj);
        }

        // default constructor
        public FilterRuleLines()
        {
        }

        // copy constructor
        public FilterRuleLines(FilterRuleLines o)
        {
            // Each rule is copied, so the two lists share no FilterRuleLine objects.
            foreach (var entry in o)
                Add(new FilterRuleLine(entry));
        }

        public override string ToString()
        {
            return "";
        }
    }

    // filter rule line
    [Serializable]
    public class FilterRuleLine : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool mApplyToLocalOrDevice1;

        private bool mApplyToRemoteOrDevice2;

        private bool mDisable;

        private PatternMatchMode mMode;

        private string mMatchPattern;

        // default constructor
        public FilterRuleLine()
        {
            // A new rule matches with Contains on an empty pattern, applies to both directions and
            // is enabled.
            mMode = PatternMatchMode.Contains;
            mMatchPattern = "";
            mApplyToLocalOrDevice1 = true;
            mApplyToRemoteOrDevice2 = true;
            mDisable = false;
        }

        // copy constructor
        public FilterRuleLine(FilterRuleLine o)
        {
            // These assignments go through the setters, but no handler can be attached yet, so no
            // events reach anyone.
            Mode = o.Mode;
            MatchPattern = o.MatchPattern;
            ApplyToLocalOrDevice1 = o.ApplyToLocalOrDevice1;
            ApplyToRemoteOrDevice2 = o.ApplyToRemoteOrDevice2;
            Disable = o.Disable;
        }

        public PatternMatchMode Mode
        {
            get { return mMode; }
            set
            {
                mMode = value;
                NotifyPropertyChanged("Mode");
            }
        }

        public string MatchPattern
        {
            get { return mMatchPattern; }
            set
            {
                mMatchPattern = value;
                NotifyPropertyChanged("MatchPattern");
            }
        }

        public bool ApplyToLocalOrDevice1
        {
            get { return mApplyToLocalOrDevice1; }
            set
            {
                mApplyToLocalOrDevice1 = value;
                NotifyPropertyChanged("ApplyToLocalOrDevice1");
            }
        }


        public bool ApplyToRemoteOrDevice2
        {
            get { return mApplyToRemoteOrDevice2; }
            set
            {
                mApplyToRemoteOrDevice2 = value;
                NotifyPropertyChanged("ApplyToRemoteOrDevice2");
            }
        }

        public bool Disable
        {
            get { return mDisable; }
            set
            {
                mDisable = value;
                NotifyPropertyChanged("Disable");
            }
        }

        /// <summary>
        /// Only the instance event is raised; unlike AutoResponseLine, there is no static event.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
