/*
 * Keeps a play history as a PlayRecord list of RecordElement entries and stores it as JSON in
 * isolated storage. A caller creates a WRPlayRecord, calls Initial with a file path and record
 * type, and then uses ReadRecordFile or a WriteRecordFile overload. Initial writes an empty list
 * to a new file, or loads an existing one and sets _icount from it. Writing an element moves or
 * appends that entry, caps the list at 100 and saves it. Read and write failures show a message
 * box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace Galrinia.Utilities
{
    /// <summary>
    /// Each DataMember field is written to and read back from the history JSON; PlayDate and
    /// Position are plain strings, so their format is whatever the caller stores.
    /// </summary>
    [DataContract]
    public class RecordElement : Galrinia.WebInterface.MediaEpisode
    {
        [DataMember]
        public string PlayDate;

        /// <summary>
        /// 观看位置
        /// </summary>
        [DataMember]
        public string Position;

        /// <summary>
        /// 剧集播放位置索引号
        /// </summary>
        [DataMember]
        public int EpsIndex;

        /// <summary>
        /// 剧集设定步长
        /// </summary>
        [DataMember]
        public int EpsStep;

        /// <summary>
        /// 总剧集数
        /// </summary>
        [DataMember]
        public int EpisodeCount;

        /// <summary>
        /// This is the same enum that chooses hashid or mid matching, but DeleteExistItem reads the
        /// instance's RecordType, not this field.
        /// </summary>
        [DataMember]
        public RecordFileType mediaType;
    }

    /// <summary>
    /// This is the JSON root. Entries are appended at the end, so index 0 holds the oldest one, and
    /// that is the entry dropped when the list is full.
    /// </summary>
    [DataContract]
    public class PlayRecord
    {
        [DataMember]
        public List<RecordElement> RecordList;
    }


    public class WRPlayRecord
    {
        public PlayRecord Records
        {
            get { return _record; }
            set { _record = value; }
        }

        public RecordFileType RecordType { get; set; }
        #region private attribute
        /// <summary>
        /// Set from the list size after Initial and after each element write; the instance
        /// WriteRecordFile compares this against 100 instead of reading Count.
        /// </summary>
        private int _icount;
        private string _filePath;

        private PlayRecord _record;
        #endregion 

        /// <summary>
        /// Starting with an empty list lets writes and DeleteExistItem work on _record before
        /// Initial runs.
        /// </summary>
        public WRPlayRecord()
        {
            _record = new PlayRecord();
            _record.RecordList = new List<RecordElement>();
        }

        /// <summary>
        /// If the file is missing, an empty PlayRecord is written and _record keeps the
        /// constructor's empty list. If ReadRecordFile fails on an existing file, it returns null,
        /// so _record becomes null and later element writes return without saving.
        /// </summary>
        public void Initial(String filePath, RecordFileType fileType)
        {
            try
            {
                _filePath = filePath;
                RecordType = fileType;

                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists(filePath) == false)
                    {
                        using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(filePath, FileMode.Create, store))
                        {
                            PlayRecord record = new PlayRecord();
                            record.RecordList = new List<RecordElement>();

                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PlayRecord));
                            serializer.WriteObject(stream, record);
                            _icount = 0;
                            stream.Dispose();
                        }
                    }
                    else
                    {
                        _record = ReadRecordFile();
                        if (_record != null)
                        {
                            this._icount = _record.RecordList.Count;
                        }
                        else
                        {
                            this._icount = 0;			
                        }
                    }

                    store.Dispose();
                }
            }
            catch (Exception xEx)
            {
                MessageBox.Show(xEx.Message, "初始化", MessageBoxButton.OK);
            }
        }
        
        /// <summary>
        /// Example: with 100 entries and an element whose key is already present, the old copy is
        /// removed and the element appended, which keeps the count at 100. With a new key, the
        /// entry at index 0 is dropped first. Passing null just saves the current list.
        /// </summary>
        public void WriteRecordFile(RecordElement rElement=null)
        {
            if (_record == null)
            {
                return;
            }
            if (rElement != null)
            {
                // Under 100 entries the new item is appended even if nothing was removed; _icount
                // follows the list after each write, so the list stops at 100.
                if (_icount < 100)
                {
                    this.DeleteExistItem(rElement);
                    _record.RecordList.Add(rElement);
                }
                else
                {
                    if (!this.DeleteExistItem(rElement))
                    {
                        _record.RecordList.RemoveAt(0);
                    }
                    _record.RecordList.Add(rElement);
                }
                _icount = _record.RecordList.Count;
                    
            }           

            try
            {
                using (IsolatedStorageFileStream stream = FileHelper.OpenFile(_filePath, FileMode.Create))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PlayRecord));
                    serializer.WriteObject(stream, _record);
                }
            }
            catch (Exception xEx)
            {
                MessageBox.Show(xEx.Message, "记录保存", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Applies the same move-to-end rule and the 100-entry cap to the caller's PlayRecord
        /// without writing to storage. It always matches by mid and uses the live Count instead of
        /// _icount; rec itself is never reassigned.
        /// </summary>
        public static void WriteRecordFile(ref PlayRecord rec, RecordElement rElement = null)
        {
            if (rec == null)
            {
                return;
            }
            if (rElement != null)
            {
                if (rec.RecordList.Count < 100)
                {
                    DeleteExistItem(rec, rElement);
                    rec.RecordList.Add(rElement);
                }
                else
                {
                    if (!DeleteExistItem(rec, rElement))
                    {
                        rec.RecordList.RemoveAt(0);
                    }
                    rec.RecordList.Add(rElement);
                }
            }
        }
        /// <summary>
        /// The current list is cleared before the read, and _record is then replaced by the
        /// deserialized object. On failure _record still points at the emptied list while null is
        /// returned, so the earlier in-memory history is gone in both cases.
        /// </summary>
        public PlayRecord ReadRecordFile()
        {
            if (this._record != null)
            {
                this._record.RecordList.Clear();
            }
            try
            {
                using (IsolatedStorageFileStream stream = FileHelper.OpenFile(_filePath, FileMode.Open))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PlayRecord));
                    _record = (PlayRecord)serializer.ReadObject(stream);
                    return Records;
                }                
            }
            catch (Exception xEx)
            {
                MessageBox.Show(xEx.Message, "读取错误", MessageBoxButton.OK);
                return null;
            }
            
        }

        /// <summary>
        /// Saves the given PlayRecord as it is: no duplicate removal, no 100-entry cap, and no
        /// change to _record or _icount. App uses this overload to store its PlayBackList.
        /// </summary>
        public void WriteRecordFile(PlayRecord record)
        {
            if (record == null)
            {
                return;
            }

            try
            {
                using (IsolatedStorageFileStream stream = FileHelper.OpenFile(_filePath, FileMode.Create))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(PlayRecord));
                    serializer.WriteObject(stream, record);
                }
            }
            catch (Exception xEx)
            {
                MessageBox.Show(xEx.Message, "记录保存", MessageBoxButton.OK);
            }

        }
        /// <summary>
        /// 如果已经存在这个节目
        /// </summary>
        /// <param name="rElement"></param>
        /// <returns></returns>
         public bool DeleteExistItem(RecordElement rElement)
         {
             // Returns whether an entry was removed; at the 100-entry cap, false tells
             // WriteRecordFile to drop the oldest entry instead.
             if (rElement == null)
             {
                 return false;
             }
             Boolean removed = false;

             for (int i=0;i< this._record.RecordList.Count;i++)
             {
                 bool isSameItem = false;
                 // The RecordType given to this instance's Initial decides whether entries match by
                 // hashid or by mid.
                 if (RecordType.Equals(RecordFileType.LOCAL))
                 {
                     isSameItem = (this._record.RecordList[i].hashid == rElement.hashid);
                 }
                 else
                 {
                     isSameItem = this._record.RecordList[i].mid == rElement.mid;

                 }
                 if(isSameItem)
                 {
                     this._record.RecordList.RemoveAt(i);
                     removed = true;
                     // Stopping after the first match removes only one duplicate, and it avoids
                     // stepping past an element after RemoveAt shifts the rest of the list down.
                     break;
                 }
             }
             return removed;
         }
         /// <summary>
         /// Unlike the instance method, this one always compares mid whatever the record type. Only
         /// rElement is checked for null, so rec must not be null.
         /// </summary>
         public static bool DeleteExistItem(PlayRecord rec,RecordElement rElement)
         {
             if (rElement == null)
             {
                 return false;
             }
             Boolean removed = false;

             for (int i = 0; i < rec.RecordList.Count; i++)
             {
                 if (rec.RecordList[i].mid == rElement.mid)
                 {
                     rec.RecordList.RemoveAt(i);
                     removed = true;
                     break;
                 }
             }
             return removed;
         }

    }
}
