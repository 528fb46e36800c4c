namespace Galrinia.Caches
{
  using System;
  using System.Collections.Generic;
  using System.IO.IsolatedStorage;
  using System.Threading;
  using System.Windows;

  /// <summary>
  /// 缓冲管理器
  /// </summary>
  /// <remarks>
  /// 缓冲数据包括图片缓存以及数据库缓存
  /// 并且, 缓冲管理器还是缓冲区的包管器, 可以将任意文件设置为缓冲区文件
  /// </remarks>
  public class CacheManager
  {
    const int _notInDeletingState = 0;
    const int _inDeletingState = 1;

    /// <summary>
    /// 清理完成
    /// </summary>
    public event Action ClearCompleted;
    /// <summary>
    /// Handlers run later on the UI dispatcher, not on the worker thread that raised the event.
    /// </summary>
    void OnClearCompleted()
    {
      Action handler = ClearCompleted;
      if (handler != null)
      {
        // Dispatched invoke, since it is in other thread
        Deployment.Current.Dispatcher.BeginInvoke(() => handler());
      }
    }

    /// <summary>
    /// 清理取消
    /// </summary>
    public event Action ClearCanceled;
    void OnClearCanceled()
    {
      Action handler = ClearCanceled;
      if (handler != null)
      {
        // Dispatched invoke, since it is in other thread
        Deployment.Current.Dispatcher.BeginInvoke(() => handler());
      }
    }

    /// <summary>
    /// 清理發生了錯誤
    /// </summary>
    public event Action<Exception> ClearErrorRaised;
    void OnClearErrorRaised(Exception ex)
    {
      Action<Exception> handler = ClearErrorRaised;
      if (handler != null)
      {
        // Dispatched invoke, since it is in other thread
        Deployment.Current.Dispatcher.BeginInvoke(() => handler(ex));
      }
    }

    private CacheManager()
    {
    }

    private static CacheManager _instance;
    /// <summary>
    /// 缓冲管理器实例
    /// </summary>
    public static CacheManager Instance
    {
      // Not synchronised; the first access is expected from a single thread, otherwise two
      // instances could be created.
      get
      {
        if (_instance == null)
        {
          _instance = new CacheManager();
        }

        return _instance;
      }
    }

    private int _deleteState;

    /// <summary>
    /// 异步取消缓冲清理
    /// </summary>
    public void AsyncCancelClearCache()
    {
      // Cancelling only resets the state flag; the worker sees it at the next IsCanceled check,
      // which happens once per file in DeleteCacheFiles, so the database and image clears already
      // under way still finish.
      Interlocked.Exchange(ref _deleteState, _notInDeletingState);
    }

    /// <summary>
    /// 异步清楚缓冲
    /// </summary>
    public void AsyncClearCache()
    {
      ThreadPool.QueueUserWorkItem(state => ClearCache());
    }

    /// <summary>
    /// 同步清理缓冲
    /// </summary>
    public void ClearCache()
    {
      // Marking the deleting state first is what lets AsyncCancelClearCache take effect; a cancel
      // issued before this line is overwritten and lost.
      Interlocked.Exchange(ref _deleteState, _inDeletingState);

      // 是否需要调用清理完成通告
      bool needCallClearCompleted = true;

      // An exception still leaves needCallClearCompleted true, so ClearErrorRaised is followed by
      // ClearCompleted.
      try
      {
        CacheDataBase.Instance.ClearDataBase();
        ImagesManager.Instance.ClearCaches();

        // Get the cache files need to delete
        List<string> needDeleteFiles = GetNeedDeleteFiles();

        // False only when the deletion loop saw a cancel, in which case ClearCanceled has already
        // been raised instead of ClearCompleted.
        needCallClearCompleted = DeleteCacheFiles(needDeleteFiles);
      }
      catch (Exception ex)
      {
        OnClearErrorRaised(ex);
      }

      // Reset before notifying, so a handler that starts a new clear begins from the not-deleting
      // state.
      Interlocked.Exchange(ref _deleteState, _notInDeletingState);

      if (needCallClearCompleted)
      {
        OnClearCompleted();
      }
    }

    /// <summary>
    /// Returns false only on cancel; a null or empty list counts as a completed clear.
    /// </summary>
    private bool DeleteCacheFiles(List<string> list)
    {
      // No files to delete , return true;
      if (list == null || list.Count <= 0)
      {
        return true;
      }

      // Is the delete canceled
      bool isCanceled = false;

      // Get the isolated storage
      using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
      {
        foreach (string path in list)
        {
          // Checked before each file, so at most the current file is deleted after a cancel
          // request.
          if (IsCanceled())
          {
            isCanceled = true;

            // Call cancel event
            OnClearCanceled();
            break;
          }

          try
          {
            // Ignore null and empty path
            if (string.IsNullOrEmpty(path))
            {
              continue;
            }
            
            store.DeleteFile(path);
          }
          catch (IsolatedStorageException)
          {
            // Ignore it, for I don't know why some files cann't be deleted
            // Maybe is the file is a non-file, or is a little, or is error one
          }
        }
      }

      return !isCanceled;
    }

    /// <summary>
    /// Returns null when neither source has any file; DeleteCacheFiles treats null as nothing to
    /// delete.
    /// </summary>
    private List<string> GetNeedDeleteFiles()
    {
      string[] cacheFiles = CacheItem.GetNeedDeleteFiles();
      string[] imageFiles = ImageTable.GetNeedDeleteFiles();

      // Get total count
      int count = (cacheFiles == null ? 0 : cacheFiles.Length);
      count += (imageFiles == null ? 0 : imageFiles.Length);

      List<string> list = null;
      if (count > 0)
      {
        list = new List<string>(count);

        if (cacheFiles != null && cacheFiles.Length > 0)
        {
          list.AddRange(cacheFiles);
        }

        if (imageFiles != null && imageFiles.Length > 0)
        {
          list.AddRange(imageFiles);
        }
      }

      return list;
    }

    bool IsCanceled()
    {
      // Compare-and-exchange with the same value is an atomic read of _deleteState.
      int original = Interlocked.CompareExchange(ref _deleteState, _notInDeletingState, _notInDeletingState);
      return (original == _notInDeletingState);
    }


  }
}
