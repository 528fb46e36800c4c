/*
 * Marks each of the eight player properties as a DataMember, so a data contract serializer writes
 * all of them. Every setter goes through SetValue, so bound views are notified when a value
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Resources;

using Microsoft.Phone;
using Microsoft.Phone.Controls;
using System.Runtime.Serialization;

using static Galrinia.Utilities.UIHelper;

namespace Galrinia.Utilities
{
    //播放器需要保存的状态信息
    [DataContract]
    public class ContractState : ImplementNotifyPropertyChanged
    {
        private int _playerState;
        private string _progName;
        private string _playerPosition;
        private string _totalLen;
        private Uri _mediaUri;
        private bool _isAutoPlay;
        private TimeSpan _mPosition;
        private bool _isLocalMedia;

        /// <summary>
        /// Only the properties carry DataMember, so deserialization fills the fields through these
        /// setters and raises notifications as it does so.
        /// </summary>
        [DataMember]
        public int PlayerState
        {
            get { return _playerState; }
            set { SetValue("PlayerState", ref _playerState, value); }
        }

        [DataMember]
        public string ProgName
        {
            get { return _progName; }
            set { SetValue("ProgName", ref _progName, value); }
        }

        [DataMember]
        public string PlayerPosition
        {
            // PlayerPosition and TotalLen are kept as strings, while MPosition holds the position
            // as a TimeSpan.
            get { return _playerPosition; }
            set { SetValue("PlayerPosition", ref _playerPosition, value); }
        }

        [DataMember]
        public bool IsLocalMedia
        {
            get { return _isLocalMedia; }
            set { SetValue("IsLocalMedia", ref _isLocalMedia, value); }
        }

        [DataMember]
        public string TotalLen
        {
            get { return _totalLen; }
            set { SetValue("TotalLen", ref _totalLen, value); }
        }

        [DataMember]
        public Uri MediaUri
        {
            get { return _mediaUri; }
            set { SetValue("MediaUri", ref _mediaUri, value); }
        }

        [DataMember]
        public bool IsAutoPlay
        {
            get { return _isAutoPlay; }
            set { SetValue("IsAutoPlay", ref _isAutoPlay, value); }
        }

        [DataMember]
        public TimeSpan MPosition
        {
            get { return _mPosition; }
            set { SetValue("MPosition", ref _mPosition, value); }
        }
        
    }
}
