/*
 * Defines the editable auto-response table: a bindable list of lines, each pairing a
 * received-message pattern and match mode with a response, a delay and two sets of variables. Each
 * line keeps its static variables and regex variable names as lists, and exposes matching string
 * properties that format the lists as text and parse text back into them. Every property change
 * raises the per-instance PropertyChanged and also a static event shared by all lines, so one
 * subscriber can follow edits to any line. Deep copies go through ModelCloner, which ends up
 * calling the copy constructors here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Common
{
    /// <summary>
    /// Handlers receive the whole updated table, not the single line that changed.
    /// </summary>
    public delegate void AutoResponseLinesUpdatedEventArgs(object sender, AutoResponseLines autoresponselines);

    // auto response lines
    [Serializable]
    public class AutoResponseLines : BindingList<AutoResponseLine>
    {
        /// <summary>
        /// Only the types ModelCloner knows are copied; any other T throws NotSupportedException.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            return ModelCloner.Clone(obj);
        }

        // default constructor
        public AutoResponseLines()
        {
        }

        // copy constructor
        public AutoResponseLines(AutoResponseLines o)
        {
            // Each line is rebuilt through its own copy constructor, so editing the copy never
            // reaches the source lines.
            foreach (var entry in o)
                Add(new AutoResponseLine(entry));
        }

        /// <summary>
        /// Wherever the table is converted to text, it shows as an empty string.
        /// </summary>
        public override string ToString()
        {
            return "";
        }
    }

    //The pattern match mode of filters
    public enum PatternMatchMode
    {
        Exact,
        Contains,
        NoMatchResponse,
        RegEx,
        StartsWith
    };

    // auto response line
    [Serializable]
    public class AutoResponseLine : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private PatternMatchMode mMode;

        private String mReceivedMessagePattern;

        private String mResponseMessage;

        private List<AutoResponseStaticVariable> mStaticVariablesKeyValuePairs ;

        private List<String> mRegexVariableNames ;

        /// <summary>
        /// The delay is stored as text and is not parsed or range-checked here; "0" is the default.
        /// </summary>
        private String mResponseDelayMs;

        // default constructor
        public AutoResponseLine()
        {
            // A new line matches with Contains, has empty pattern and response, no variables and a
            // delay of "0".
            mMode = PatternMatchMode.Contains;
            mReceivedMessagePattern = "";
            mResponseMessage = "";
            mStaticVariablesKeyValuePairs = new List<AutoResponseStaticVariable>();
            mRegexVariableNames = new List<String>();
            mResponseDelayMs = "0";
        }

        // copy constructor
        public AutoResponseLine(AutoResponseLine o)
        {
            // These go through the property setters, so each of the four assignments raises
            // PropertyChangedStatic if anyone is subscribed, even while the copy is being built.
            Mode = o.Mode;
            ReceivedMessagePattern = o.ReceivedMessagePattern;
            ResponseMessage = o.ResponseMessage;
            mStaticVariablesKeyValuePairs = new List<AutoResponseStaticVariable>();
            // Fresh AutoResponseStaticVariable objects are created, so renaming or revaluing a
            // variable on the copy leaves the source untouched.
            foreach (var entry in o.mStaticVariablesKeyValuePairs)
                mStaticVariablesKeyValuePairs.Add(new AutoResponseStaticVariable { Name = entry.Name, Value = entry.Value });
            mRegexVariableNames = new List<String>(o.mRegexVariableNames);
            ResponseDelayMs = o.ResponseDelayMs;
        }

        /// <summary>
        /// Static, so one subscription receives changes from every AutoResponseLine instance; the
        /// sender is the changed line.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChangedStatic; //Static event to share autoresponse line change with simulator

        /// <summary>
        /// Text view of the regex variable names. Setting it replaces the list and raises no change
        /// notification.
        /// </summary>
        [XmlIgnore]
        public String RegexVariableNames
        {
            get { return RegexVariableListToString(mRegexVariableNames); }
            set { mRegexVariableNames = RegexVariablesNamesAsStringToList(value); }
        }

        /// <summary>
        /// Returns the live list, so adding or removing names through it changes this line directly
        /// and raises no event.
        /// </summary>
        public List<String> RegexVariableNamesAsList
        {
            get { return (mRegexVariableNames); }
        }

        public List<AutoResponseStaticVariable> StaticVariablesAsList
        {
            get { return (mStaticVariablesKeyValuePairs); }
        }

        /// <summary>
        /// Text view of the static variables. Setting it re-parses the text into a new list and
        /// then raises a notification.
        /// </summary>
        [XmlIgnore]
        public String StaticVariables
        {
            get { return AutoResponseStaticVariableListToString(mStaticVariablesKeyValuePairs); }
            set { mStaticVariablesKeyValuePairs = AutoResponseStaticVariablesAsStringToList(value); NotifyPropertyChanged("StaticVariables"); }
        }


        //Static String Variables Processing
        //format is %Name%=Value; %Name2%=Value with; unlimited separator count allowed ';'
        //order is presereved in List
        private String AutoResponseStaticVariableListToString(List<AutoResponseStaticVariable> Variables)
        {
            // For example, variables A=1 and B=two produce "%A%=1; %B%=two", and an empty list
            // produces "".
            String AutoResponseStaticVariableString = "";
            int index = 0;
            foreach (AutoResponseStaticVariable entry in Variables)
            {
                if (index != 0)
                    AutoResponseStaticVariableString += "; ";
                AutoResponseStaticVariableString += "%" + entry.Name + "%=" + entry.Value;
                index++;
            }
            return (AutoResponseStaticVariableString);
        }


        private List<AutoResponseStaticVariable> AutoResponseStaticVariablesAsStringToList(String VariablesAsString)
        {
            List<AutoResponseStaticVariable> Variables = new List<AutoResponseStaticVariable>();

            if (!string.IsNullOrEmpty(VariablesAsString))
            {
                // The name must be letters or digits, and the value runs up to the next ';'. For
                // example, "%A%=1; %B%=two" yields A="1" and B="two". A value containing ';' is
                // cut at that point, and entries whose names use other characters are dropped.
                MatchCollection matches = Regex.Matches(VariablesAsString, @"%([a-zA-Z0-9]*)%=([^;]*)");

                foreach (Match match in matches)
                {
                    AutoResponseStaticVariable autoresponsestaticvariable = new AutoResponseStaticVariable();
                    autoresponsestaticvariable.Name = match.Groups[1].Value;
                    autoresponsestaticvariable.Value = match.Groups[2].Value;
                    Variables.Add(autoresponsestaticvariable);
                }
            }
            return (Variables);
        }

        //Regex Variable Names Processing (Regex pattern may contain multiple variables)
        //format is %Name%,%Name2%; unlimited separator count allowed ';' or ','
        //order preserved in List
        private String RegexVariableListToString(List<String> DynaimcVariableNamesAsList)
        {
            // For example, the names X and Y produce "%X%; %Y%".
            String DynamicVariableNamesAsString = "";
            int index = 0;
            foreach (String entry in DynaimcVariableNamesAsList)
            {
                if (index != 0)
                    DynamicVariableNamesAsString += "; ";
                DynamicVariableNamesAsString += "%" + entry + "%";
                index++;
            }
            return (DynamicVariableNamesAsString);
        }

        private List<String> RegexVariablesNamesAsStringToList(String VariablesAsString)
        {
            List<String> VariableNames = new List<String>();

            if (!string.IsNullOrEmpty(VariablesAsString))
            {
                // Only the %Name% tokens are kept, and any text between them is skipped. For
                // example, "%X%; %Y%" and "%X%,%Y%" both yield [X, Y], and null or empty text
                // yields an empty list.
                MatchCollection matches = Regex.Matches(VariablesAsString, @"%([a-zA-Z0-9]*)%;? ?");

                foreach (Match match in matches)
                    VariableNames.Add(match.Groups[1].Value);
            }
            return (VariableNames);
        }

        public PatternMatchMode Mode
        {
            get { return mMode; }
            set { mMode = value; NotifyPropertyChanged("Mode"); }
        }

        public String ReceivedMessagePattern
        {
            get { return mReceivedMessagePattern; }
            set { mReceivedMessagePattern = value; NotifyPropertyChanged("ReceivedMessagePattern"); }
        }

        public String ResponseDelayMs
        {
            get { return mResponseDelayMs; }
            set { mResponseDelayMs = value; NotifyPropertyChanged("ResponseDelayMs"); }
        }

        public String ResponseMessage
        {
            get { return mResponseMessage; }
            set { mResponseMessage = value; NotifyPropertyChanged("ResponseMessage"); }
        }

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            // The static event fires after the instance event and carries the same property name.
            if (PropertyChangedStatic != null)
                PropertyChangedStatic(this, new PropertyChangedEventArgs(name)); //Static event to share autoresponse line change with simulator
        }


    }

}
