namespace PenFirmwareUpdate.Properties {
    using System.IO;
    using System.Resources;

    /// <summary>
    /// The app's texts (Resources.resx) and the bundled firmware package.
    /// </summary>
    internal class Resources {

        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("PenFirmwareUpdate.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static byte[] _985123_livepen2T_firmware_upgrade_1_7_3_2 {
            get {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("PenFirmwareUpdate.Resources.985123_livepen2T_firmware_upgrade_1_7_3_2.bin"))
                using (MemoryStream bytes = new MemoryStream()) {
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
