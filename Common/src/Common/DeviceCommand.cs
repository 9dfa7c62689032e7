using System.ComponentModel;

namespace Common
{
    // one named command of the device commands tool window; saved in the simulator file
    public class DeviceCommand : INotifyPropertyChanged
    {
        private string mName;
        private string mSendText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return mName; }
            set { mName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); }
        }

        public string SendText
        {
            get { return mSendText; }
            set { mSendText = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SendText")); }
        }
    }
}
