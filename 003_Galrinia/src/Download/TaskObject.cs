/*
 * Holds one download task's persisted state as a data contract, with identifiers, URLs, paths,
 * status, byte counts and timestamps. Every field except IsDispatchInProgress is a data member and
 * so is serialised. GetProperties turns the record into an ObservableTaskProperties snapshot.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galrinia.Utilities;


namespace Galrinia.Download
{
    [DataContract]
    public class TaskObject
    {
        [DataMember]
        public int currentEpisode = 0;
        [DataMember]
        public string mtype;
        [DataMember]
        public string Name;
        [DataMember]
        public string FilePath;
        [DataMember]
        public string TemporaryPath;
        [DataMember]
        public string DispatchUrl;
        [DataMember]
        public string MplayUrl;
        [DataMember]
        public string HashId;
        [DataMember]
        public string MediaId;
        [DataMember]
        public string RequestUrl;
        [DataMember]
        public string TransferRequestId;
        [DataMember]
        public List<string> RequestUrlCandidates = null;
        [DataMember]
        public TaskStatus Status;
        [DataMember]
        public TaskStatus StatusBeforeFailed;
        [DataMember]
        public long TotalBytesToTransfer;
        [DataMember]
        public long BytesTransferred;
        [DataMember]
        public DateTime DateCreated;
        [DataMember]
        public DateTime DateUpdated;
        [DataMember]
        public String Message = string.Empty;

        /// <summary>
        /// Not a data member, so a deserialised task has the default false.
        /// </summary>
        public bool IsDispatchInProgress = false;

        /// <summary>
        /// TemporaryPath, TransferRequestId, RequestUrlCandidates, StatusBeforeFailed, the dates
        /// and Message are not copied, and MplayUrl skips StringHelper.Copy.
        /// </summary>
        public ObservableTaskProperties GetProperties()
        {
            return new ObservableTaskProperties()
            {
                CurrentEpisode=currentEpisode,
                MType = mtype,
                Name = StringHelper.Copy(this.Name),
                MediaId = StringHelper.Copy(this.MediaId),
                HashId = StringHelper.Copy(this.HashId),
                DispatchUrl = StringHelper.Copy(this.DispatchUrl),
                MplayUrl = this.MplayUrl,
                RequestUrl = StringHelper.Copy(this.RequestUrl),
                FilePath = StringHelper.Copy(FilePath),
                Status = Status,
                Progress =
                {
                    Total = TotalBytesToTransfer,
                    Transferred = BytesTransferred
                },
            };
        }
    }
}
