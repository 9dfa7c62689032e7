namespace CANBusHandlerSystem.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the images of the CAN windows' tool strips.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CANBusHandlerSystem.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap deleteFlat_16 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("deleteFlat_16"))); }
        }
        
        internal static System.Drawing.Bitmap upFlat_16 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("upFlat_16"))); }
        }
        
        internal static System.Drawing.Bitmap downFlat_16 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("downFlat_16"))); }
        }
        
        internal static System.Drawing.Bitmap copyFlat_16 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("copyFlat_16"))); }
        }
    }
}
