// Stand-in for Microsoft.Phone.Info.DeviceStatus: facts about the device, here read from this machine.
using System;

namespace Microsoft.Phone.Info
{
    /// <summary>
    /// Here the app's memory limit and the device's total are one GC figure; a phone's app limit is
    /// lower.
    /// </summary>
    public static class DeviceStatus
    {
        public static string DeviceName
        {
            get { return Environment.MachineName; }
        }

        public static string DeviceManufacturer
        {
            get { return System.IO.File.Exists(VendorFile) ? System.IO.File.ReadAllText(VendorFile).Trim() : string.Empty; }
        }

        private const string VendorFile = "/sys/class/dmi/id/sys_vendor";

        public static long DeviceTotalMemory
        {
            get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }
        }

        public static long ApplicationMemoryUsageLimit
        {
            get { return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes; }
        }

        public static long ApplicationCurrentMemoryUsage
        {
            get { return Environment.WorkingSet; }
        }
    }
}
