// Stand-in for Microsoft.Phone.Info.DeviceExtendedProperties: the device's extended facts, read from this machine.
// "DeviceUniqueId" is, as on the phone, a 20-byte hash that stays the same on one device: here of the machine id.
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            if (propertyName != "DeviceUniqueId")
                return false;
            string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : System.Environment.MachineName;
            propertyValue = SHA1.HashData(Encoding.UTF8.GetBytes(id));
            return true;
        }
    }
}
