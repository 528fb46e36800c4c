/*
 * Caches ImageTable rows, keyed by picture URL, in a LINQ to SQL database file in isolated storage
 * through one shared instance. Every public static method takes _lockObject, calls OpenDataBase to
 * create the instance on first use, and then works on _instance. OpenDataBase asks
 * DataBaseVersionHelper whether the application version changed and, if so, drops the old database
 * before creating a fresh one, so cached rows do not outlive a version change. Dispose closes the
 * connection and clears _instance, so the next call opens the database again and repeats the
 * version check.
 */
using System;
using System.IO.IsolatedStorage;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Windows.Resources;
using System.Collections.Generic;
using Galrinia.Utilities;

namespace Galrinia.Caches
{
	/// <summary>
	/// 支持线程同步操作的图片数据库类
	/// </summary>
	public class ImageDataBase : DataContext, IDisposable
	{
        private static string _dbConnectionString = "Data Source=isostore:/ImageDataBase.sdf";
        private static string _versionFilePath = "ImageDataBaseVersion.dat";

		private ImageDataBase() : base(_dbConnectionString) 
		{ 
			//使用显式构造函数调用基类构造函数, 打开(或创建, 若文件不存在)指定路径下的数据库文件, 并返回对应的LINQ对象 
		} 


		private bool _isDisposed;
		public Table<ImageTable> Items; 
		/// <summary>
		/// This is the shared instance; it is null until OpenDataBase runs and becomes null again
		/// after Dispose.
		/// </summary>
		private static ImageDataBase _instance;
		private static readonly object _lockObject = new object();

		/// <summary>
        /// 调用时手动关闭数据库对象和相关资源
        /// </summary> 
		public void Dispose()
		{
            // Dispose takes the same lock as the static methods, so the connection is not closed
            // while one of them is using _instance.
            lock (_lockObject)
            {
                if (!_isDisposed)
                {
					//关闭数据库连接
                    base.Dispose();
                    _instance = null;
					
					//清除自动释放
					GC.SuppressFinalize(this);

                    _isDisposed = true;
                }
            }
		}

		/// <summary>
		/// 析构时自动调用Dispose
		/// </summary>
		~ImageDataBase()
		{
			Dispose();
		}

		/// <summary>
		/// 线程安全, 向数据库里加入一条ImageTable记录
		/// </summary>
		/// <param name="item">要插入的记录</param>
		public static void AddItemToDataBase(ImageTable item)
		{
            if (item == null)
            {
                return;
            }

            lock (_lockObject)
            {
                OpenDataBase();
                //有可能因为同步的缘故, 已经没有这个item了, 被别的线层更新了, 直接返回
                if (GetImageTableFromDataBase(item.PicureUrl) != null)
                {
                    return;
                }
                // A row is inserted only when none has this URL, which keeps URLs unique;
                // GetImageTableFromDataBase relies on this because SingleOrDefault throws when
                // more than one row matches.
                _instance.Items.InsertOnSubmit(item);
                _instance.SubmitChanges();
            }
		}

		/// <summary>
		/// 线程安全, 批量插入ImageTable记录
		/// </summary>
		/// <param name="collection">存储要插入的记录的集合</param>
		public static void AddAllItemsToDataBase(ICollection<ImageTable> collection)
		{
			if (collection == null || collection.Count <= 0)
			{
				return;
			}

            lock (_lockObject)
            {
                OpenDataBase();
                HashSet<string> urls = new HashSet<string>();
                foreach (ImageTable item in collection)
                {
                    // Checks the database and earlier items in this batch, so of two items with one
                    // URL in the same collection only the first is inserted.
                    if (urls.Add(item.PicureUrl) && GetImageTableFromDataBase(item.PicureUrl) == null)
                    {
                        _instance.Items.InsertOnSubmit(item);
                    }
                }
                // All queued inserts are written in one SubmitChanges, which still runs when every
                // item was skipped.
                _instance.SubmitChanges();
            }
		}

		/// <summary>
		/// 线程安全的Get方法
		/// </summary>
		/// <param name="url"></param>
		public static ImageTable ThreadSafeGetImageTableFromDataBase(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return null;
			}
			ImageTable item;
            lock (_lockObject)
            {
                OpenDataBase();
                item = GetImageTableFromDataBase(url);
            }
            return item;
		}

		/// <summary>
		/// Callers must hold _lockObject and have called OpenDataBase, since this method reads
		/// _instance directly.
		/// </summary>
		private static ImageTable GetImageTableFromDataBase(string url)
		{ 
			return (from item in _instance.Items where item != null && item.PicureUrl == url select item).SingleOrDefault(); 
		}

		/// <summary>
		/// 线程安全, 删除一条记录及其图片文件
		/// </summary>
		/// <param name="url">图片地址</param>
		public static void DeleteItemFromDatabase(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return;
			}

			lock (_lockObject)
			{
				OpenDataBase();
				ImageTable item = GetImageTableFromDataBase(url);
				if (item != null)
				{
					item.DeleteImageFile();
					_instance.Items.DeleteOnSubmit(item);
					_instance.SubmitChanges();
				}
			}
		}

		/// <summary>
		/// 打开数据库文件
		/// </summary>
		private static ImageDataBase OpenDataBase()
		{
			// OpenDataBase is not locked itself; every caller already holds _lockObject, which
			// keeps two threads from creating two instances.
			if (_instance == null)
			{
				_instance = new ImageDataBase();
                // IsNewVersion also rewrites the version file, so only the first open after a
                // version change deletes the database.
                if (IsNewVersion())
                {
                    if (_instance.DatabaseExists())
                    {
                        _instance.DeleteDatabase();
                    }
                }
                if (!_instance.DatabaseExists())
                {
                    _instance.CreateDatabase();
                }
			}
			return _instance; 
		}

        private static bool IsNewVersion()
        {
            return !DataBaseVersionHelper.CheckAndUpdateDatabaseVersion(_versionFilePath);
        }

		/// <summary>
		/// 线程安全, 清空数据库, 但不删除数据库文件
		/// </summary>
		public static void ClearDataBase()
		{ 
			lock(_lockObject)
			{
				OpenDataBase();
				// Rows are deleted, but the database file stays and the version file is left
				// alone.
				if (_instance.DatabaseExists())
				{
					IQueryable<ImageTable> itemsToBeDeleted =
						from item in _instance.Items select item;
					_instance.Items.DeleteAllOnSubmit(itemsToBeDeleted);
					_instance.SubmitChanges();
				}
			}
		}
	}
}
