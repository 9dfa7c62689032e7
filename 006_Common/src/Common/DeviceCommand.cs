namespace Common
{
    // one named command of the device commands tool window; saved in the simulator file
    public class DeviceCommand
    {
        public string Name { get; set; }

        public string SendText { get; set; }
    }
}
