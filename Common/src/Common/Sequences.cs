/*
 * Defines the sequence model: a bindable list of named sequences, each holding a bindable list of
 * lines. A line holds a mode, a command, arguments, pass and fail jump targets and a timeout, all
 * kept as text. Copy constructors at each level copy the level below, so ModelCloner can deep-copy
 * any of these types. Lines raise PropertyChanged from most setters, while Sequence raises no
 * notifications at all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Common
{
    // sequences
    [Serializable]
    public class Sequences : BindingList<Sequence>
    {
        /// <summary>
        /// Types that ModelCloner does not list throw NotSupportedException.
        /// </summary>
        public static T DeepClone<T>(T obj)
        {
            return ModelCloner.Clone(obj);
        }

        // default constructor
        public Sequences()
        {
        }

        // copy constructor
        public Sequences(Sequences o)
        {
            // Each sequence is copied together with all of its lines.
            foreach (var entry in o)
                Add(new Sequence(entry));
        }

        public override string ToString()
        {
            return "";
        }
    }

    /// <summary>
    /// Has no change notification, so renaming a sequence does not by itself refresh bound views.
    /// </summary>
    [Serializable]
    public class Sequence
    {
        private String mName;

        private SequenceLines mSequenceLines;

        public String Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public SequenceLines SequenceLines
        {
            get { return mSequenceLines; }
            set { mSequenceLines = value; }
        }

        public static T DeepClone<T>(T obj)
        {
            return ModelCloner.Clone(obj);
        }

        public Sequence()
        {
            // Every new sequence starts with the same default name and an empty line list; nothing
            // here keeps names unique.
            Name = "New Sequence";
            SequenceLines = new SequenceLines();
        }

        public Sequence(Sequence o)
        {
            Name = o.Name;
            // A null line list stays null in the copy instead of becoming an empty list.
            SequenceLines = o.SequenceLines == null ? null : new SequenceLines(o.SequenceLines);
        }
    }

    // sequence lines
    [Serializable]
    public class SequenceLines : BindingList<SequenceLine>
    {
        public static T DeepClone<T>(T obj)
        {
            return ModelCloner.Clone(obj);
        }

        // default constructor
        public SequenceLines()
        {
        }

        // copy constructor
        public SequenceLines(SequenceLines o)
        {
            foreach (var entry in o)
                Add(new SequenceLine(entry));
        }

        public override string ToString()
        {
            return "";
        }
    }

    // Sequence line
    [Serializable]
    public class SequenceLine : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private SequenceLineMode mMode;

        private String mCommand;

        private String mArguments;

        private String mIfPassGoto;

        private String mIfFailGoto;

        private String mTimeout;

        // default constructor
        public SequenceLine()
        {
            // A new line is a Send step with every text field empty.
            mMode = SequenceLineMode.Send;
            mCommand = "";
            mArguments = "";
            mIfPassGoto = "";
            mIfFailGoto = "";
            mTimeout = "";
        }

        // copy constructor
        public SequenceLine(SequenceLine o)
        {
            // Writes the fields directly, so building a copy raises no events.
            mMode = o.Mode;
            mCommand = o.Command;
            mArguments = o.Arguments;
            mIfPassGoto = o.IfPassGoto;
            mIfFailGoto = o.IfFailGoto;
            mTimeout = o.Timeout;
        }

        public SequenceLineMode Mode
        {
            get { return mMode; }
            set
            {
                mMode = value;
                NotifyPropertyChanged("Mode");
            }
        }

        public String Command
        {
            get { return mCommand; }
            set
            {
                mCommand = value;
                NotifyPropertyChanged("Command");
            }
        }

        /// <summary>
        /// Worked out from Arguments on each read, so the result is a new list that is never stored
        /// or serialized, and editing it changes nothing.
        /// </summary>
        [XmlIgnore]
        public List<String> RegexVariableNamesAsList
        {
            get { return (RegexVariablesNamesAsStringToList(mArguments)); }
        }

        //Regex Variable Names Processing (Regex pattern may contain multiple variables)
        //format is %Name%,%Name2%; unlimited separator count allowed ';' or ','
        //order preserved in List
        private string RegexVariableListToString(List<string> DynaimcVariableNamesAsList)
        {
            // For example, the names X and Y produce "%X%; %Y%".
            string DynamicVariableNamesAsString = "";
            int index = 0;
            foreach (string entry in DynaimcVariableNamesAsList)
            {
                if (index != 0)
                    DynamicVariableNamesAsString += "; ";
                DynamicVariableNamesAsString += "%" + entry + "%";
                index++;
            }
            return (DynamicVariableNamesAsString);
        }


        public string Arguments
        {
            get { return mArguments; }
            set
            {
                mArguments = value;
                NotifyPropertyChanged("Arguments");
            }
        }

        public String IfPassGoto
        {
            get { return mIfPassGoto; }
            set
            {
                mIfPassGoto = value;
                NotifyPropertyChanged("IfPassGoto");
            }
        }

        public String IfFailGoto
        {
            get { return mIfFailGoto; }
            set
            {
                mIfFailGoto = value;
                NotifyPropertyChanged("IfFailGoto");
            }
        }

        public String Timeout
        {
            get { return mTimeout; }
            set
            {
                mTimeout = value;
            }
        }

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private List<String> RegexVariablesNamesAsStringToList(String VariablesAsString)
        {
            List<String> VariableNames = new List<String>();

            if (!string.IsNullOrEmpty(VariablesAsString))
            {
                // Picks out %Name% tokens made of letters or digits. For example, arguments "%A%
                // %B%" yield [A, B].
                MatchCollection matches = Regex.Matches(VariablesAsString, @"%([a-zA-Z0-9]*)%;? ?");

                foreach (Match match in matches)
                    VariableNames.Add(match.Groups[1].Value);
            }
            return (VariableNames);
        }
    }
}
