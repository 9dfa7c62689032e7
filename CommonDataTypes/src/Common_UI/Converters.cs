using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Common_UI
{
    /// <summary>
    /// The usual serial bit rates to pick from; any other number can be typed.
    /// </summary>
    public class SerialBaudDropDownConverter : Int32Converter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(new[] { 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 230400, 460800, 921600 });
        }
    }

    /// <summary>
    /// Texts to pick from a drop-down; any other text can be typed.
    /// </summary>
    public abstract class TextDropDownConverter : StringConverter
    {
        protected abstract string[] Values { get; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) => true;

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Values);
        }
    }

    /// <summary>
    /// The CAN bit rates, in bit/s.
    /// </summary>
    public class CanDeviceBaudDropDownConverter : TextDropDownConverter
    {
        protected override string[] Values => new[] { "10000", "20000", "50000", "100000", "125000", "250000", "500000", "800000", "1000000" };
    }

    public class StxDropDownConverter : TextDropDownConverter
    {
        protected override string[] Values => new[] { "<02>", "<02><32>", "<02><95>" };
    }

    public class EtxDropDownConverter : TextDropDownConverter
    {
        protected override string[] Values => new[] { "<03>", "<13>", "<10>", "<13><10>", "<10><13>" };
    }

    /// <summary>
    /// An IPv4 address in dotted form; other text is refused.
    /// </summary>
    public class ipConverter : TextDropDownConverter
    {
        protected override string[] Values => new[] { "0.0.0.0", "255.255.255.255" };

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = (value as string)?.Trim();
            if ((text != null) && ((text.Split('.').Length != 4) || !IPAddress.TryParse(text, out IPAddress address) || (address.AddressFamily != AddressFamily.InterNetwork)))
            {
                throw new FormatException("'" + text + "' is not an IPv4 address such as 192.168.1.100.");
            }
            return base.ConvertFrom(context, culture, text ?? value);
        }
    }
}
