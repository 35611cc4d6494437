/*
 * Finds the host's Bluetooth adapter address through WMI and converts colon-separated hex
 * addresses to numbers. ToString walks the Win32_NetworkAdapterConfiguration instances and takes
 * the first whose description contains "bluetooth" in any case and that has a MAC address. It
 * returns an empty string when none matches. ToUlong folds the groups into one value, most
 * significant first.
 */
using System;
using System.Management;

namespace Evmetix.Live.PenAccess.Common
{
    public class HostBTAddress
    {
        public static string ToString()
        {
            string BT_MAC = string.Empty;
            using (ManagementClass objMc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                using (ManagementObjectCollection objMOC = objMc.GetInstances())
                {
                    foreach (ManagementObject objMO in objMOC)
                    {
                        using (objMO)
                        {
                            string description = objMO["Description"] as string;
                            if (description != null && description.ToString().ToLower().Contains("bluetooth"))
                            {
                                string adapter = objMO["MacAddress"] as string;
                                if (adapter != null)
                                {
                                    // The two leading zero groups pad a six-byte MAC to eight
                                    // groups, which fill the 64 bits of ToUlong's result.
                                    BT_MAC = "00:00:" + adapter;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return BT_MAC;
        }

        public static ulong ToUlong(string value)
        {
            string[] byteArr = value.Split(':');
            ulong btAddress = 0;
            for (int index = 0; index < byteArr.Length; index++)
            {
                // An empty group, as in "00::01" or a trailing colon, throws; an empty input
                // splits into one empty group and throws too.
                if (byteArr[index] == string.Empty)
                {
                    throw new ArgumentException("Invalid BlueTooth format.");
                }
                // Each group shifts the total up one byte, so "01:02" gives 1 * 256 + 2 = 258;
                // more than eight groups do not fit in 64 bits.
                btAddress *= 256; // 0x100
                btAddress += Convert.ToByte(byteArr[index], 16);
            }
            return btAddress;
        }
    }
}
