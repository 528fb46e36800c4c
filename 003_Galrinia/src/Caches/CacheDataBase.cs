/*
 * Keeps cache items in a LINQ to SQL database in isolated storage, behind one lazily created
 * shared instance. Creating that instance deletes and rebuilds the database when IsNewVersion
 * reports a new version, and creates it if it is missing. The add, update, delete, find and clear
 * methods all take the same static lock as creation and Dispose. After Dispose they do nothing and
 * return false, null or nothing. Dispose also clears the shared instance, so the next Instance
 * call opens a new context and runs the version check again.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Data.Linq;
using System.Windows;
using System.Windows.Controls;
using Galrinia.WebInterface;
using Galrinia.WebInterface.Interfaces;
using Galrinia.Utilities;

namespace Galrinia.Caches
{
    public class CacheDataBase : DataContext, IDisposable
    {
        #region Members

        /// <summary>
        /// Static, so one lock orders instance creation, Dispose and every data call, whichever
        /// instance made them.
        /// </summary>
        private static readonly object _lockObject = new object();
        private static CacheDataBase _instance = null;
        /// <summary>
        /// Set once, under the lock; every data method checks it before touching the context.
        /// </summary>
        private bool _isDisposed;

        #endregion

        #region Config Params

        private static string _dbConnectionString = "Data Source=isostore:/CacheDataBase.sdf";
        private static string _versionFilePath = "CacheDataBaseVersion.dat";

        #endregion

        #region Public Members

        /// <summary>
        /// Builds the instance under the lock, so two threads racing on first access get the same
        /// object.
        /// </summary>
        public static CacheDataBase Instance
        {
            get
            {
                lock (_lockObject)
                {
                    if (_instance == null)
                    {
                        _instance = new CacheDataBase();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Guarded by _isDisposed, so a second call, such as the one the finalizer makes, does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            lock (_lockObject)
            {
                if (!_isDisposed)
                {
                    _isDisposed = true;
                    base.Dispose();
                    GC.SuppressFinalize(this);
                    _instance = null;
                }
            }
        }

        #endregion

        #region Constructor, Deconstructor

        /// <summary>
        /// Order matters: a new version first removes the old file, and then the existence check
        /// recreates it with the current schema.
        /// </summary>
        private CacheDataBase() : base(_dbConnectionString)
        {
            if (IsNewVersion() && DatabaseExists())
            {
                DeleteDatabase();
            }
            if (!DatabaseExists())
            {
                CreateDatabase();
            }
        }

        ~CacheDataBase()
        {
            Dispose();
        }

        /// <summary>
        /// A false result from CheckAndUpdateDatabaseVersion for the version file counts as a new
        /// version.
        /// </summary>
        private static bool IsNewVersion()
        {
            return !Caches.DataBaseVersionHelper.CheckAndUpdateDatabaseVersion(_versionFilePath);
        }

        #endregion

        #region Database Access

        public Table<CacheItem> Items;

        /// <summary>
        /// Only changes an item that already exists: it returns false for null, after Dispose, or
        /// when no row has the key, and otherwise copies the values into the tracked row and
        /// submits.
        /// </summary>
        public bool UpdateCache(CacheItem cache)
        {
            if (cache == null)
            {
                return false;
            }

            lock (_lockObject)
            {
                if (_isDisposed)
                {
                    return false;
                }
                CacheItem item = Find(cache.Key);
                if (item == null)
                {
                    return false;
                }
                item.Update(cache);
                SubmitChanges();
            }
            return true;
        }

        /// <summary>
        /// The key is not looked up first, and Find expects at most one row per key.
        /// </summary>
        public bool AddNewCache(CacheItem cache)
        {
            if (cache == null)
            {
                return false;
            }

            lock (_lockObject)
            {
                if (_isDisposed)
                {
                    return false;
                }
                Items.InsertOnSubmit(cache);
                SubmitChanges();
            }
            return true;
        }

        /// <summary>
        /// Returns quietly for an empty key, after Dispose, or when no row matches.
        /// </summary>
        public void DeleteCache(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                return;
            }

            CacheItem cache;
            lock (_lockObject)
            {
                if (_isDisposed)
                {
                    return;
                }
                cache = Find(key);
                if (cache != null)
                {
                    Items.DeleteOnSubmit(cache);
                    SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Find the Cache with given Key, No thread-safe property support
        /// </summary>
        private CacheItem Find(String key)
        {
            if (String.IsNullOrEmpty(key))
            { //ignore empty key
                return null;
            }
            // SingleOrDefault returns null when nothing matches and throws if more than one row
            // has the key.
            return (from CacheItem item in Items
                    where item != null && item.Key == key
                    select item).SingleOrDefault();
        }

        public CacheItem ThreadSafeFind(String key)
        {
            CacheItem cache;
            lock (_lockObject)
            {
                if (_isDisposed)
                {
                    return null;
                }
                cache = Find(key);
            }
            return cache;
        }

        /// <summary>
        /// Deletes every row but keeps the database file and its schema.
        /// </summary>
        public void ClearDataBase()
        {
            lock (_lockObject)
            {
                if (_isDisposed)
                {
                    return;
                }
                if (DatabaseExists())
                {
                    IQueryable<CacheItem> dataBaseItems = from CacheItem item in Items
                                                          select item;
                    Items.DeleteAllOnSubmit<CacheItem>(dataBaseItems);
                    SubmitChanges();
                }
            }
        }

        #endregion
    }
}
