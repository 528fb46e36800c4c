/*
 * Static settings backed by the application's isolated storage settings, plus values taken from
 * the running assembly and the device. Mute and volume are reread from storage on every get and
 * written back on set, with a default stored on first read when no key exists; the user
 * identifier, version and device ID are worked out once and then cached in static fields.
 */
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Text;
using Microsoft.Phone.Info;

namespace Galrinia.Utilities
{
    public class AppSettings
    {
        public const string AppID = "00000000-0000-0000-0000-000000000000";

        public const string UserIdentifierName = "uid";
        public const string SoundVolumeKey = "volume";
        public const string SoundMuteKey = "mute";
        public static readonly string ChannelIndexHistoryFile = "index-history.dat";
        public static readonly string PlaybackHistoryFile = "playback-history-later-than-1_1_0_2.dat";
        public static readonly string AppPersistedDataFile = "app-persist.dat";
        public static readonly string PlaybackLocalFile = "playback-history-local-later-than-1_1_0_2.dat";

        private static double _soundvolume = -1;

        private static bool _isMute = false;
        /// <summary>
        /// Reading is not free of side effects: with no stored key, false is added to the settings
        /// so later reads find it.
        /// </summary>
        public static bool SoundMute
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(SoundMuteKey))
                {
                    _isMute = (bool)IsolatedStorageSettings.ApplicationSettings[SoundMuteKey];
                }
                else
                {
                    _isMute = false;
                    IsolatedStorageSettings.ApplicationSettings.Add(SoundMuteKey, _isMute);
                }
                return _isMute;
            }
            set
            {
                _isMute = value;
                if (IsolatedStorageSettings.ApplicationSettings.Contains(SoundMuteKey))
                {
                    IsolatedStorageSettings.ApplicationSettings[SoundMuteKey] = _isMute;
                }
                else
                {
                    IsolatedStorageSettings.ApplicationSettings.Add(SoundMuteKey, _isMute);
                }
            }
        }

        /// <summary>
        /// Defaults to 1, which is then stored, so the stored value also starts inside the 0 to 1
        /// range the setter enforces.
        /// </summary>
        public static double SoundVolume
        {
            get
            {
                if (IsolatedStorageSettings.ApplicationSettings.Contains(SoundVolumeKey))
                {
                    _soundvolume = (double)IsolatedStorageSettings.ApplicationSettings[SoundVolumeKey];
                }
                else
                {
                    _soundvolume = 1d;
                    IsolatedStorageSettings.ApplicationSettings.Add(SoundVolumeKey, _soundvolume);
                }
                return _soundvolume;
            }
            set
            {
                // Values outside 0 to 1 are ignored: the stored and cached volume stay as they
                // were, and no exception is thrown.
                if (value >= 0 && value <= 1)
                {
                    _soundvolume = value;
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(SoundVolumeKey))
                    {
                        IsolatedStorageSettings.ApplicationSettings[SoundVolumeKey] = _soundvolume;
                    }
                    else
                    {
                        IsolatedStorageSettings.ApplicationSettings.Add(SoundVolumeKey, _soundvolume);
                    }
                }
            }
        }

        private static string _userIdentifier;
        /// <summary>
        /// The Guid is stored as a Guid, and both the stored path and the fresh path yield its
        /// string form, so the identifier stays the same across reads and app runs while the
        /// settings persist.
        /// </summary>
        public static string UserIdentifier
        {
            get
            {
                if (_userIdentifier == null)
                {
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(UserIdentifierName))
                    {
                        _userIdentifier = IsolatedStorageSettings.ApplicationSettings[UserIdentifierName].ToString();
                    }
                    else
                    {
                        Guid guid = Guid.NewGuid();
                        IsolatedStorageSettings.ApplicationSettings.Add(UserIdentifierName, guid);
                        _userIdentifier = guid.ToString();
                    }
                }
                return _userIdentifier;
            }
        }

        private static string _applicationVersion;
        public static string ApplicationVersion
        {
            get
            {
                if (_applicationVersion == null)
                {
                    var assemblyStr = Assembly.GetExecutingAssembly().FullName;
                    var versionStr = assemblyStr.Split('=')[1];
                    _applicationVersion = versionStr.Split(',')[0]; 
                }
                return _applicationVersion;
            }
        }

        // 获取App的Device Id
        private static string _deviceUniqueId;
        public static string DeviceUniqueId
        {
            get
            {
                // An empty cache counts as unset, so after a failed read the lookup is tried again
                // on the next get.
                if (string.IsNullOrEmpty(_deviceUniqueId))
                {
                    _deviceUniqueId = string.Empty;
                    object value = null;
                    try
                    {
                        // If the property is missing, value stays null and the Length access
                        // throws; the catch then leaves the ID as the empty string set above.
                        DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out value);
                        var deviceID = (byte[])value;
                        var stringBuilder = new StringBuilder();
                        // Each byte is written in decimal with no separator, so bytes 1, 255, 7
                        // give "12557"; the result is not fixed-width.
                        for (int i = 0; i < deviceID.Length; i++)
                        {
                            stringBuilder.Append(deviceID[i].ToString());
                        }
                        _deviceUniqueId = stringBuilder.ToString();
                    }
                    catch (Exception)
                    {

                    }
                }
                return _deviceUniqueId;
            }
        }
    }
}
