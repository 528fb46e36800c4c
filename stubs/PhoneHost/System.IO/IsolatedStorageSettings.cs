// Stand-in for Silverlight's System.IO.IsolatedStorage.IsolatedStorageSettings: the application's settings, kept as
// the phone keeps them in the file "__ApplicationSettings" of the isolated store (the value types on the first line,
// then the values by DataContractSerializer), so each value keeps its type and lasts from one run to the next.
// Every change is written at once.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private static readonly object _lock = new object();
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (_lock)
                {
                    if (_applicationSettings == null)
                    {
                        _applicationSettings = new IsolatedStorageSettings();
                        _applicationSettings.Load();
                    }
                    return _applicationSettings;
                }
            }
        }

        public object this[string key]
        {
            get
            {
                lock (_lock)
                {
                    return _values[key];
                }
            }
            set
            {
                lock (_lock)
                {
                    _values[key] = value;
                    // Silverlight's setter only changes the dictionary in memory, which reaches
                    // the file on Save or when the application closes; here every set writes the
                    // whole file at once.
                    Save();
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_lock)
            {
                return _values.ContainsKey(key);
            }
        }

        public void Add(string key, object value)
        {
            lock (_lock)
            {
                _values.Add(key, value);
                Save();
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                Type[] types = KnownTypes(_values.Values);
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream stream = store.OpenFile(FileName, FileMode.Create))
                {
                    StreamWriter writer = new StreamWriter(stream);
                    writer.WriteLine(string.Join("\t", types.Select(t => t.AssemblyQualifiedName)));
                    writer.Flush();
                    new DataContractSerializer(typeof(Dictionary<string, object>), types).WriteObject(stream, _values);
                }
            }
        }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return;
                using (Stream stream = store.OpenFile(FileName, FileMode.Open))
                {
                    string line = ReadLine(stream);
                    Type[] types = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(Type.GetType)
                        .Where(t => t != null).ToArray();
                    _values = (Dictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>), types)
                        .ReadObject(stream);
                }
            }
        }

        private static Type[] KnownTypes(IEnumerable<object> values)
        {
            return values.Where(v => v != null).Select(v => v.GetType()).Distinct().ToArray();
        }

        // Reads the first line byte by byte, so the serializer starts right after it.
        private static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                bytes.Add((byte)b);
            return Text.Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }
    }
}
