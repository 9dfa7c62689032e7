/*
 * Defines a bindable list of device commands; the copy constructor rebuilds each entry from its
 * SendText and Name.
 */
using System.ComponentModel;

namespace Common
{
    //Device command lines
    public class DeviceCommands : BindingList<DeviceCommand>
    {
        // default constructor
        public DeviceCommands()
        {
        }

        // copy constructor
        public DeviceCommands(DeviceCommands o)
        {
            foreach (var entry in o)
                Add(new DeviceCommand()
                { SendText = entry.SendText, Name = entry.Name });
        }

        public override string ToString()
        {
            return "";
        }
    }
}
