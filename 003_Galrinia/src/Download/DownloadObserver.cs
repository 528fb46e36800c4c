/*
 * Mirrors download tasks into the bindable lists of any number of observers.
 * ObservableTaskProperties holds one task's details as properties that raise PropertyChanged only
 * when a value actually changes. DownloadObserverAgent keeps the registered observers and applies
 * each add, remove, update or full resync to every observer's TaskList. Entries are matched to
 * tasks by HashId. Observers must be registered before tasks are added, because the agent does not
 * replay earlier changes to late observers.
 */
using System;
using Galrinia.Utilities;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Galrinia.Download
{
    public class ObservableTaskProperties : UIHelper.ImplementNotifyPropertyChanged
    {
        // Properties for TaskObject.
        private int _currentEpisode;
        private String _mtype;
        private String _name;
        private String _hashId;
        private String _mediaId;
        private String _dispatchUrl;
        private String _mplayUrl;
        private String _requestUrl;
        private String _filePath;

        // The properties below are used to binding to the control.
        private TransferProgress _progress = new TransferProgress();
        private TaskStatus _status;

        public int CurrentEpisode
        {
            set { SetValue<int>("CurrentEpisode", ref _currentEpisode, value); }
            get { return _currentEpisode; }
        }

        public String MType
        {
            set { SetValue<String>("MType", ref _mtype, value); }
            get { return _mtype; }
        }

        public String Name
        {
            set { SetValue<String>("Name", ref _name, value); }
            get { return _name; }
        }

        public String HashId
        {
            set { SetValue<String>("HashId", ref _hashId, value); }
            get { return _hashId; }
        }

        public String MediaId
        {
            set { SetValue<String>("MediaId", ref _mediaId, value); }
            get { return _mediaId; }
        }

        public String DispatchUrl
        {
            set { SetValue<String>("DispatchUrl", ref _dispatchUrl, value); }
            get { return _dispatchUrl; }
        }

        public String MplayUrl
        {
            set { SetValue<String>("MplayUrl", ref _mplayUrl, value); }
            get { return _mplayUrl; }
        }

        public String RequestUrl
        {
            set { SetValue<String>("RequestUrl", ref _requestUrl, value); }
            get { return _requestUrl; }
        }

        public String FilePath
        {
            set { SetValue<String>("FilePath", ref _filePath, value); }
            get { return _filePath; }
        }

        public TransferProgress Progress
        {
            get { return _progress; }
        }

        public TaskStatus Status
        {
            set { SetValue<TaskStatus>("Status", ref _status, value); }
            get { return _status; }
        }
    }

    public class DownloadObserverAgent
    {
        /// <summary>
        /// Each observer appears at most once, because RegisterObserver skips duplicates.
        /// </summary>
        private List<IDownloadObserver> _observers;

        public DownloadObserverAgent()
        {
            _observers = new List<IDownloadObserver>();
        }

        public void RegisterObserver(IDownloadObserver observer)
        {
            // IndexOf compares with Equals, so registering the same observer again has no effect.
            if (_observers.IndexOf(observer) < 0)
            {
                _observers.Add(observer);
            }
        }

        /// <summary>
        /// Appends without looking for an existing entry with the same HashId, so adding a task
        /// twice lists it twice.
        /// </summary>
        public void AddTask(TaskObject task)
        {
            foreach (var observer in _observers)
            {
                observer.TaskList.Add(task.GetProperties());
            }
        }

        /// <summary>
        /// Removes only the first entry whose HashId matches, in each observer that has one.
        /// </summary>
        public void RemoveTask(TaskObject task)
        {
            foreach (var observer in _observers)
            {
                var props = FindObserverTaskProperties(task, observer);
                if (null != props)
                {
                    observer.TaskList.Remove(props);
                }
            }
        }

        /// <summary>
        /// Copies the status and byte counts onto the matching entry. Observers with no entry for
        /// this HashId are left untouched.
        /// </summary>
        public void UpdateTask(TaskObject task)
        {
            foreach (var observer in _observers)
            {
                var props = FindObserverTaskProperties(task, observer);
                if (null != props)
                {
                    props.Status = task.Status;
                    props.Progress.Total = task.TotalBytesToTransfer;
                    props.Progress.Transferred = task.BytesTransferred;
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds every non-null list from the given tasks. A null tasks argument
        /// leaves the lists empty.
        /// </summary>
        public void Synchronize(IEnumerable<TaskObject> tasks)
        {
            foreach (var observer in _observers)
            {
                ObservableCollection<ObservableTaskProperties> taskPropsList = observer.TaskList;
                if (null != taskPropsList)
                {
                    taskPropsList.Clear();
                    if (null != tasks)
                    {
                        foreach (var task in tasks)
                        {
                            taskPropsList.Add(task.GetProperties());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first entry with the same HashId. Returns null when there
        /// is no match or the observer's TaskList is null.
        /// </summary>
        public static ObservableTaskProperties FindObserverTaskProperties(TaskObject task, IDownloadObserver observer)
        {
            ObservableCollection<ObservableTaskProperties> taskPropsList = observer.TaskList;
            if (null != taskPropsList)
            {
                foreach (var taskProps in taskPropsList)
                {
                    if (taskProps.HashId == task.HashId)
                    {
                        return taskProps;
                    }
                }
            }

            return null;
        }
    }
}
