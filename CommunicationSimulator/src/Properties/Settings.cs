using System.Configuration;
using System.Drawing;

namespace CommunicationSimulator.Properties
{
    /// <summary>
    /// Where the main window was, per user.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads go through
        /// one lock.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default string is parsed as "x, y" by the Point converter.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100, 100")]
        public Point MainForm_Location
        {
            get { return (Point)this["MainForm_Location"]; }
            set { this["MainForm_Location"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1100, 650")]
        public Size MainForm_Size
        {
            get { return (Size)this["MainForm_Size"]; }
            set { this["MainForm_Size"] = value; }
        }
    }
}
