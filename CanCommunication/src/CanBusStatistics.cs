/*
 * Keeps a fixed table of ten bus statistics for binding, each addressed by its name and unit
 * joined with one space, such as "Messages Rx Msg/s" or "Peak Load %". The eight message and error
 * entries hold whole numbers and the two load entries hold doubles, as chosen by the IntIsDataType
 * flag given at construction. Every setter and getter scans for the first entry whose key matches;
 * a setter does nothing and a getter returns 0 when none matches.
 */
using Common;

namespace CanCommunication
{
    public class CanBusStatistics : SortableBindingList<CanBusStatistic>
    {
        public CanBusStatistics() : base()
        {
            this.Add(new CanBusStatistic() { Name = "Messages", Unit = "Total", IntIsDataType = true});
            this.Add(new CanBusStatistic() { Name = "Messages", Unit = "Msg/s", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Messages Rx", Unit = "Total", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Messages Rx", Unit = "Msg/s", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Messages Tx", Unit = "Total", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Messages Tx", Unit = "Msg/s", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Errors", Unit = "Total", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Errors", Unit = "Err/s", IntIsDataType = true });
            this.Add(new CanBusStatistic() { Name = "Load", Unit = "%", IntIsDataType = false });
            this.Add(new CanBusStatistic() { Name = "Peak Load", Unit = "%", IntIsDataType = false });
        }


        /// <summary>
        /// Goes through the Value setter, which parses the text into the long or double chosen by
        /// the entry's flag; text that doesn't parse throws, and doubles are parsed with the
        /// current culture.
        /// </summary>
        public void SetStatistic(string statisticName, string value)
        {
            foreach (CanBusStatistic statistic in this)
            {
                if ((statistic.Name + " " + statistic.Unit) == statisticName)
                {
                    statistic.Value = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes IntValue whatever the entry's flag, so on a double entry the number is stored but
        /// Value does not show it.
        /// </summary>
        public void SetStatistic(string statisticName, long value)
        {
            foreach (CanBusStatistic statistic in this)
            {
                if ((statistic.Name + " " + statistic.Unit) == statisticName)
                {
                    statistic.IntValue = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Writes DoubleValue whatever the flag, so on an integer entry Value still shows IntValue.
        /// </summary>
        public void SetStatistic(string statisticName, double value)
        {
            foreach (CanBusStatistic statistic in this)
            {
                if ((statistic.Name + " " + statistic.Unit) == statisticName)
                {
                    statistic.DoubleValue = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns IntValue even for the load entries, where it stays 0 unless the long overload
        /// wrote it.
        /// </summary>
        public long GetStatisticAsInt(string statisticName)
        {
            foreach (CanBusStatistic statistic in this)
            {
                if ((statistic.Name + " " + statistic.Unit) == statisticName)
                    return statistic.IntValue;
            }

            return 0;
        }

        /// <summary>
        /// Reads only the field the flag selects, so "Load %" returns DoubleValue and "Errors
        /// Total" returns IntValue widened to double.
        /// </summary>
        public double GetStatisticAsDouble(string statisticName)
        {
            foreach (CanBusStatistic statistic in this)
            {
                if ((statistic.Name + " " + statistic.Unit) == statisticName)

                    return statistic.IntIsDataType ? statistic.IntValue : statistic.DoubleValue;
            }

            return 0;
        }


        /// <summary>
        /// The Value setter zeroes only the field each entry's flag selects; the other numeric
        /// field keeps its value.
        /// </summary>
        public void ResetStatistics()
        {
            foreach (CanBusStatistic statistic in this)
                statistic.Value = "0";
        }
    }

    /// <summary>
    /// Holds both a long and a double; IntIsDataType decides which one Value reads and writes.
    /// </summary>
    public class CanBusStatistic
    {
        string name;
        string unit;
        string value;
        long intValue;
        double doubleValue;
        bool intIsDataType;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        public string Value
        {
            // Formats the selected numeric field rather than returning the stored text, so setting
            // "007" reads back as "7".
            get
            {
                if (intIsDataType)
                    return intValue.ToString();
                else
                    return doubleValue.ToString();
            }
            set
            {
                if (intIsDataType)
                {
                    this.value = value;
                    intValue = long.Parse(value);
                }
                else
                {
                    this.value = value;
                    doubleValue = double.Parse(value);
                }

            }
        }

        public double DoubleValue
        {
            get { return doubleValue; }
            set { doubleValue = value; }
        }

        public bool IntIsDataType
        {
            get { return intIsDataType; }
            set { intIsDataType = value; }
        }

        public long IntValue
        {
            get { return intValue; }
            set { intValue = value; }
        }
    }
}
