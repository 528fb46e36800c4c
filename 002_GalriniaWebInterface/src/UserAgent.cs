/*
 * Reads the version from the executing assembly's full name, and the client and device from the
 * first two ';'-separated parts of its AssemblyConfiguration attribute. Each value is cached in a
 * static field on first access.
 */
using System.Reflection;
using Galrinia.WebInterface.Helpers;

namespace Galrinia.WebInterface
{
    public class UserAgent 
    {
        private static string _version = null;
        private static string _client = null;
        private static string _device = null;

        public static string Version 
        {
            get
            {
                // Computed only once, and later reads return the cached value through
                // StringHelper.StringCopy.
                if (_version == null)
                {
                    var assemblyInfo = Assembly.GetExecutingAssembly().FullName;
                    var coreInfo = assemblyInfo.Split(new[] { '=' })[1];
                    _version = coreInfo.Split(new[] { ',' })[0];
                }
                return StringHelper.StringCopy(_version);
            }
        }

        public static string Client
        {
            get
            {
                if (_client == null)
                {
                    // The assembly must carry an AssemblyConfiguration attribute, or attrs[0]
                    // throws. For example, "abc;phone" gives Client "abc".
                    var attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
                    var assemblyConfig = (AssemblyConfigurationAttribute)attrs[0];
                    _client = assemblyConfig.Configuration.Split(new[] { ';' })[0];
                }   
                return StringHelper.StringCopy(_client);
            }
        }

        public static string Device
        {
            get
            {
                if (_device == null)
                {
                    var attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
                    var assemblyConfig = (AssemblyConfigurationAttribute)attrs[0];
                    // Index 1 needs at least one ';' in the configuration string. For example,
                    // "abc;phone" gives Device "phone".
                    _device = assemblyConfig.Configuration.Split(new[] { ';' })[1];
                }
                return StringHelper.StringCopy(_device);
            }
        }
    }
}
