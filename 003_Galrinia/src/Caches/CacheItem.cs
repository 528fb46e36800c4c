/*
 * Stores one cached value in isolated storage and describes it with a LINQ to SQL row holding its
 * key, the file path, the value's type name and an absolute expiry time. CreateCache is the only
 * public way to build a filled item: the private constructor picks a fresh file under the Caches
 * folder and calls SaveCache. SaveCache writes strings as raw text and writes DataContract types
 * as Json.NET JSON. GetValue reads that file back through GetValueFromFile, using the stored type
 * name to choose raw text or JSON deserialization. ClearCaches and GetNeedDeleteFiles work on the
 * shared Caches folder as a whole rather than on one item.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;

using Newtonsoft.Json;

namespace Galrinia.Caches
{
    /// <summary>
    /// Mapped as a LINQ to SQL table; raising PropertyChanging before each column changes lets a
    /// DataContext track the edit.
    /// </summary>
    [Table]
    public class CacheItem : INotifyPropertyChanging
    {
        #region implement INotifyPropertyChanging
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Reads the event into a local first so a handler removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        private void OnPropertyChanging(string propertyName)
        {
            PropertyChangingEventHandler handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        } 
        #endregion

        /// <summary>
        /// Parameterless constructor so the data mapping can build rows it loads; such items get
        /// their fields from the stored columns.
        /// </summary>
        public CacheItem()
        {
        }

        /// <summary>
        /// 创建缓存项
        /// </summary>
        /// <param name="key">缓存Key</param>
        /// <param name="value">缓存项对应值</param>
        /// <param name="expiration">Sliding过期间隔</param>
        private CacheItem(string key, object value, TimeSpan expiration)
        {
            // The expiry is fixed once here as creation time plus the interval, e.g. now plus 30
            // minutes, and nothing in this class moves it later.
            Key = key;
            AbsoluteExpiration = DateTime.Now.Add(expiration);
            // A new GUID per item keeps two items with the same key from sharing one file, which
            // Update relies on when it swaps files.
            FilePath = _directory + "/" + Guid.NewGuid().ToString() + ".cch";

            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    SaveCache(file, FilePath, value);
                }
                catch (Exception)
                {
                    // Any write failure only clears the flag; CreateCache then returns null
                    // instead of throwing.
                    _isFileWirteSuccess = false;
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Key
        /// </summary>
        private string _key;
        /// <summary>
        /// The key is the primary key, so the store holds at most one row per key.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public string Key
        {
            get { return _key; }
            set
            {
                if (_key != value)
                {
                    OnPropertyChanging("Key");
                    _key = value;
                }
            }
        }

        /// <summary>
        /// 值存储路径
        /// </summary>
        private string _filePath;
        [Column]
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    OnPropertyChanging("FilePath");
                    _filePath = value;
                }
            }
        }

        /// <summary>
        /// 值类全名
        /// </summary>
        private string _valueTypeFullName;
        [Column]
        public string ValueTypeFullName
        {
            get { return _valueTypeFullName; }
            set
            {
                if (_valueTypeFullName != value)
                {
                    OnPropertyChanging("ValueTypeFullName");
                    _valueTypeFullName = value;
                }
            }
        }

        /// <summary>
        /// 过期时间
        /// </summary>
        private DateTime _absoluteExpiration;
        [Column]
        public DateTime AbsoluteExpiration
        {
            get { return _absoluteExpiration; }
            set
            {
                if (_absoluteExpiration != value)
                {
                    OnPropertyChanging("AbsoluteExpiration");
                    _absoluteExpiration = value;
                }
            }
        }

        //文件是否写入成功标志
        private bool _isFileWirteSuccess = true;

        /// <summary>
        /// 判断是否已经过期
        /// </summary>
        /// <returns></returns>
        public bool IsExpiry()
        {
            // Counts as expired from the exact expiry moment onward, because the comparison uses
            // >=.
            return DateTime.Now >= AbsoluteExpiration;
        }

        /// <summary>
        /// 创建缓存项
        /// </summary>
        /// <param name="key">缓存Key</param>
        /// <param name="value">缓存项对应值</param>
        /// <param name="expiration">Sliding过期间隔</param>
        /// <returns></returns>
        public static CacheItem CreateCache(string key, object value, TimeSpan expiration)
        {
            // Returns null for an empty key or a null value. It also returns null when SaveCache
            // refuses the type, e.g. a boxed int, which is neither a string nor marked
            // DataContract.
            if (string.IsNullOrEmpty(key) || value == null) return null;
            CacheItem cache = new CacheItem(key, value, expiration);
            if (!cache._isFileWirteSuccess)
            {
                return null;
            }
            return cache;
        }

        /// <summary>
        /// 使用从外部传入的CacheItem中的值更新自己的值
        /// </summary>
        /// <param name="newCache"></param>
        public void Update(CacheItem newCache)
        {
            // Only a non-null item with the same key is merged; any other input leaves this item
            // unchanged.
            if (newCache == null) return;
            if (newCache.Key != this.Key) return;

            using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The old file is deleted before FilePath is overwritten, because after the swap
                // nothing refers to it any more. From then on this item uses the file that
                // newCache wrote.
                storeFile.DeleteFile(FilePath);
            }
            this.FilePath = newCache.FilePath;
            this.AbsoluteExpiration = newCache.AbsoluteExpiration;
            this.ValueTypeFullName = newCache.ValueTypeFullName;
        }

        /// <summary>
        /// 从别的存储中获取对应的值
        /// </summary>
        /// <returns></returns>
        public object GetValue()
        {
            // Any failure while reading or deserializing yields null, so callers cannot tell a
            // damaged file from a missing value.
            try
            {
                return GetValueFromFile();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 清除本地所有缓存
        /// </summary>
        public static void ClearCaches()
        {
            using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storeFile.DirectoryExists(_directory))
                {
                    // Files are deleted one by one first, because the directory has to be empty
                    // before DeleteDirectory can remove it.
                    string[] filesNames = storeFile.GetFileNames(_directory + "/*");
                    foreach (string filesName in filesNames)
                    {
                        storeFile.DeleteFile(_directory + "/" + filesName);
                    }

                    storeFile.DeleteDirectory(_directory);
                }
            }
        }

        /// <summary>
        /// 获取需要删除的缓存文件列表
        /// </summary>
        /// <returns></returns>
        public static string[] GetNeedDeleteFiles()
        {
            using (IsolatedStorageFile storeFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Returns full paths such as "Caches/x.cch", or null when the folder is missing or
                // empty, never an empty array.
                if (storeFile.DirectoryExists(_directory))
                {
                    string[] filesNames = storeFile.GetFileNames(_directory + "/*");
                    if (filesNames != null && filesNames.Length > 0)
                    {
                        string[] files = new string[filesNames.Length];
                        for (int i = 0; i < filesNames.Length; i++)
                        {
                            files[i] = _directory + "/" + filesNames[i];
                        }
                        return files;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 存值
        /// </summary>
        /// <param name="file"></param>
        /// <param name="filename"></param>
        /// <param name="value"></param>
        private void SaveCache(IsolatedStorageFile file, string filename, object value)
        {
            // Once an earlier step has cleared the flag, nothing more is written.
            if (!_isFileWirteSuccess)
            {
                return;
            }
            //添加特性的目的在于解决部分类反序列化失败的问题
            Type valueType = value.GetType();
            if (valueType != typeof(String) && !valueType.IsDefined(typeof(System.Runtime.Serialization.DataContractAttribute), false))
            {
                _isFileWirteSuccess = false;
                return;
            }

            // The assembly-qualified name lets Type.GetType resolve the type again later, even
            // when it is defined outside the core library.
            ValueTypeFullName = valueType.AssemblyQualifiedName.ToString();

            if (file.FileExists(filename))
            {
                // Any leftover file is removed first, because FileMode.CreateNew fails when the
                // file already exists.
                file.DeleteFile(filename);
            }

            //保证文件夹一定是存在的
            if (!file.DirectoryExists(_directory))
            {
                file.CreateDirectory(_directory);
            }

            // The writers are disposed in order, which flushes the text before the stream closes.
            using (IsolatedStorageFileStream stream = file.OpenFile(filename, System.IO.FileMode.CreateNew))
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(stream))
                {
                    if(valueType == typeof(String))
                    {
                        writer.Write((string)value);
                    }
                    else
                    {
                        writer.Write(JsonConvert.SerializeObject(value));
                    }
                }
            }
        }

        /// <summary>
        /// 从本地文件里读取缓存
        /// </summary>
        /// <returns></returns>
        private object GetValueFromFile()
        {
            object result = null;
            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Returns null when the file is gone, when the type name throws or no longer
                // resolves, and otherwise uses the same string-versus-JSON split as SaveCache.
                if (!file.FileExists(FilePath)) return null;
                System.Type type;
                try
                {
                   type = System.Type.GetType(ValueTypeFullName);
                }
                catch(Exception)
                {
                    return null;
                }

                if (type == null) return null;
                using (IsolatedStorageFileStream stream = file.OpenFile(FilePath, System.IO.FileMode.Open))
                {
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                    {
                        string json = reader.ReadToEnd();
                        if (type == typeof(String))
                        {
                            result = json;
                        }
                        else
                        {
                            result = JsonConvert.DeserializeObject(json, type);
                        }
                    }
                }
            }
            return result;
        }



        #region 缓存文档操作

        /// <summary>
        /// 存储位置
        /// </summary>
        private static string _directory = "Caches";

        #endregion
    }
}
