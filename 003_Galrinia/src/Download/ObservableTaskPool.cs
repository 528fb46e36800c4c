/*
 * Keeps an observable download queue of TaskObject items and mirrors each task to its own JSON
 * file, named by HashId, in one storage folder. The constructor restores saved tasks from that
 * folder. Add, Remove, Update and RemoveAll each change the in-memory collection, the matching
 * profile file and the DownloadObserverAgent together, so the queue, the files and the observers
 * stay in step. Bound controls see changes through CollectionChanged, which passes on the inner
 * collection's events. RegisterObserver gives a new observer a snapshot of task properties and
 * binds it to a list control on the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using Galrinia.Utilities;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Windows;

namespace Galrinia.Download
{
    /// <summary>
    /// 提供代码、控件监视下载队列集合的工具对象。
    /// 代码监视通过IDownloadObserver接口实现。
    /// 控件监视使用双向数据绑定实现。
    /// </summary>
    public class ObservableTaskPool : IEnumerable<TaskObject>, INotifyCollectionChanged
    {
        /// <summary>
        /// 构造实例。
        /// </summary>
        public ObservableTaskPool(string storageDirectory)
        {
            // Subscribed before Restore runs, so the tasks added during restore also raise
            // CollectionChanged.
            _pool = new ObservableCollection<TaskObject>();
            _pool.CollectionChanged += OnCollectionChanged;

            _storageDirectory = string.Copy(storageDirectory);
            // Removes one trailing slash so paths join cleanly, e.g. "Downloads/" becomes
            // "Downloads" and a profile path becomes "Downloads/abc.json".
            if (_storageDirectory.EndsWith("/")) _storageDirectory = _storageDirectory.Remove(_storageDirectory.Length - 1);
            _observerAgent = new DownloadObserverAgent();

            Restore();
        }

        /// <summary>
        /// 向任务队列添加指定任务。
        /// </summary>
        /// <param name="task">指定的任务。</param>
        public void Add(TaskObject task)
        {
            // The task is persisted as soon as it is queued, so it can be restored after a
            // restart.
            _pool.Add(task);

            BackupTask(task);
            _observerAgent.AddTask(task);
        }

        /// <summary>
        /// 获取指定状态的任务数量。
        /// </summary>
        /// <param name="status">任务状态。</param>
        /// <returns>状态为status的任务数量。</returns>
        public int Count(TaskStatus status)
        {
            int count = 0;
            foreach (TaskObject task in _pool)
            {
                if (task.Status == status) count++;
            }

            return count;
        }

        /// <summary>
        /// Two tasks with the same HashId share one profile file, so the second backup overwrites
        /// the first.
        /// </summary>
        private string GetTaskProfilePath(TaskObject task)
        {
            return _storageDirectory + "/" + task.HashId + ".json";
        }

        /// <summary>
        /// 从队列中移除指定任务。
        /// </summary>
        /// <param name="task">指定任务。</param>
        public void Remove(TaskObject task)
        {
            // The profile file and the observers change only when the task was really in the pool.
            if (_pool.Remove(task))
            {
                FileHelper.DeleteFile(GetTaskProfilePath(task));
                _observerAgent.RemoveTask(task);
            }
        }

        /// <summary>
        /// 清空队列中的所有任务。
        /// </summary>
        public void RemoveAll()
        {
            // All profile files are deleted before the pool is cleared, because clearing first
            // would leave nothing to walk.
            foreach (TaskObject task in _pool)
                FileHelper.DeleteFile(GetTaskProfilePath(task));
            _pool.Clear();

            // Observers get one full resync instead of a removal notice per task.
            ForceSynchronizeObservers();
        }

        /// <summary>
        /// 更新指定任务的状态。
        /// </summary>
        /// <param name="task">指定任务。</param>
        public void Update(TaskObject task)
        {
            // Call this after changing a task so the saved profile and the observers catch up;
            // changing a task does not trigger it on its own.
            BackupTask(task);
            _observerAgent.UpdateTask(task);
        }

        /// <summary>
        /// 查找特定状态的第一个任务。如果队列为空或无匹配状态的任务则返回null。
        /// </summary>
        /// <param name="status">指定的任务状态查询条件</param>
        /// <returns>特定状态的第一个任务</returns>
        public TaskObject First(TaskStatus status)
        {
            foreach (TaskObject task in _pool)
            {
                if (task.Status == status) return task;
            }

            return null;
        }

        /// <summary>
        /// 备份下载队列的数据。
        /// </summary>
        public void Backup()
        {
            foreach (TaskObject task in _pool)
                BackupTask(task);
        }

        /// <summary>
        /// FileMode.Create overwrites any earlier profile. A null stream or a serializer error
        /// leaves the task unsaved and raises no error.
        /// </summary>
        private void BackupTask(TaskObject task)
        {
            string filepath = GetTaskProfilePath(task);

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TaskObject));

            using (IsolatedStorageFileStream file = FileHelper.OpenFile(filepath, System.IO.FileMode.Create))
            {
                if (file != null)
                {
                    try
                    {
                        serializer.WriteObject(file, task);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 从存储中还原队列。
        /// </summary>
        public void Restore()
        {
            string[] filenames = null;

            // Only .json files are read. The names come back without the folder, which is why it
            // is added again below.
            FileHelper.ListFiles(_storageDirectory + "/*.json", ref filenames);
            if (filenames != null && filenames.Length > 0)
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(TaskObject));
                foreach (string filename in filenames)
                {
                    using (IsolatedStorageFileStream file = FileHelper.OpenFile(_storageDirectory + "/" + filename, System.IO.FileMode.Open))
                    {
                        if (file != null)
                        {
                            try
                            {
                                // Unreadable or broken profiles are skipped. Restore never checks
                                // for tasks already in the pool, so each call adds every profile
                                // it finds.
                                TaskObject task = (TaskObject)serializer.ReadObject(file);
                                if (task != null) _pool.Add(task);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }

            // Restored tasks bypass Add, so observers learn about them only through this resync.
            ForceSynchronizeObservers();
        }

        /// <summary>
        /// 强制同步所有观测者。
        /// </summary>
        public void ForceSynchronizeObservers()
        {
            _observerAgent.Synchronize(_pool);
        }

        /// <summary>
        /// 为指定观测者注册状态观测。观测者收到的观测消息是任务队列的当前快照。
        /// </summary>
        /// <param name="observer">观测者</param>
        public void RegisterObserver(IDownloadObserver observer, ItemsControl ItemsControlTaskListViewer)
        {
            _observerAgent.RegisterObserver(observer);

            // The property snapshot is built on the calling thread. Only the assignment to the
            // observer and the ItemsSource binding are posted to the UI dispatcher.
            ObservableCollection<ObservableTaskProperties> temp = new ObservableCollection<ObservableTaskProperties>();
            foreach (TaskObject task in _pool)
            {
                temp.Add(task.GetProperties());
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    observer.TaskList = temp;
                    ItemsControlTaskListViewer.ItemsSource = observer.TaskList;
                });
        }

        /// <summary>
        /// Linear scan that returns the first match, or null when no task has that request id.
        /// </summary>
        public TaskObject FindTaskObjectByRequestId(string requestId)
        {
            foreach (TaskObject task in _pool)
            {
                if (task.TransferRequestId == requestId)
                {
                    return task;
                }
            }

            return null;
        }

        public TaskObject FindTaskObjectByHashId(string hashId)
        {
            foreach (TaskObject task in _pool)
            {
                if (task.HashId == hashId)
                {
                    return task;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取下载队列容量。
        /// </summary>
        public int Size
        {
            get { return _pool.Count; }
        }

        /// <summary>
        /// 下载队列。
        /// </summary>
        private ObservableCollection<TaskObject> _pool;

        private string _storageDirectory;

        private DownloadObserverAgent _observerAgent;

        IEnumerator<TaskObject> IEnumerable<TaskObject>.GetEnumerator()
        {
            return ((_pool as IEnumerable<TaskObject>).GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (_pool as IEnumerable).GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Passes on the inner collection's events unchanged, so the sender is the inner
        /// collection, not this pool.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (CollectionChanged != null) CollectionChanged(sender, e);
        }
    }
}
