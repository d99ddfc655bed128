/*
 * Holds the metadata of one key: creator and key IDs, name, creation and last-access text, size,
 * position and the remaining amount. Each property setter stores its value and raises
 * PropertyChanged with the property's name, so bound views refresh. Serialization goes through
 * ISerializable: GetObjectData writes named entries and the serialization constructor reads the
 * same names back through the setters. The remaining amount is not trusted as stored; it is
 * recomputed from size and position whenever it is read.
 */
#region using

using System.Runtime.Serialization;
using System.ComponentModel;
using System;
#endregion

namespace MimeTec.Applications.VPad.Data
{
    [Serializable()]
    public class KeyData : ISerializable, INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Size, position and remaining are unsigned 64-bit counts, and remaining is meant to equal
        /// size minus position.
        /// </summary>
        private ulong _keySize = 0;
        private ulong _keyPosition = 0;
        private ulong _keyRemaining = 0;
        private string _lastAccess = string.Empty;
        private string _createdOn = string.Empty;
        private string _keyName = string.Empty;
        /// <summary>
        /// default(Guid) is Guid.Empty, so an instance from the parameterless constructor carries
        /// empty IDs until they are assigned.
        /// </summary>
        private Guid _keyId = default(Guid);
        private Guid _creatorID = default(Guid);
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region CTOR
        public KeyData()
        {
        }

        /// <summary>
        /// Fields are written directly rather than through the properties, so no PropertyChanged
        /// fires and KeyName is kept whole, without the 128-character cut.
        /// </summary>
        public KeyData(Guid CreatorId, string CreatedOn, ulong Position, Guid KeyId, String KeyName, ulong Size, string LastAccess)
        {
            _creatorID = CreatorId;
            _createdOn = CreatedOn;
            _keyId = KeyId;
            _keyName = KeyName;
            _keyPosition = Position;
            _keySize = Size;
            _lastAccess = LastAccess;

            // Remaining is derived only for a nonzero size; for example Size 1000 and Position 200
            // give 800, while Size 0 leaves it at 0.
            if (_keySize > 0)
                _keyRemaining = _keySize - _keyPosition;
        }
        #endregion

        #region Serialization CTOR
        // used by Deserialization 
        public KeyData(SerializationInfo info, StreamingContext ctxt)
        {
            // retrieve the values
            CreatorID = (System.Guid)info.GetValue("CreatorID", typeof(System.Guid));
            // Values pass through the property setters, so KeyName is truncated and the stored
            // KeyRemaining is replaced on its next read. Each entry is looked up by the name
            // GetObjectData wrote it under, so order does not matter, but a missing name throws
            // SerializationException.
            CreatedOn = (string)info.GetValue("CreatedOn", typeof(string));
            KeyPosition = (UInt64)info.GetValue("KeyPosition", typeof(UInt64));
            KeyId = (System.Guid)info.GetValue("KeyId", typeof(System.Guid));
            KeyName = (string)info.GetValue("KeyName", typeof(string));
            KeyRemaining = (UInt64)info.GetValue("KeyRemaining", typeof(UInt64));
            KeySize = (UInt64)info.GetValue("KeySize", typeof(UInt64));
            LastAccess = (string)info.GetValue("LastAccess", typeof(string));
        }
        #endregion

        #region Read/Write Properties

        public Guid CreatorID
        {
            get { return _creatorID; }
            set 
            { 
                _creatorID = value;
                OnPropertyChanged("CreatorID");
            }
        }

        public string CreatedOn
        {
            get { return _createdOn; }
            set 
            { 
                _createdOn = value;
                OnPropertyChanged("CreatedOn");
            }
        }

        public Guid KeyId
        {
            get { return _keyId; }
            set 
            { 
                _keyId = value;
                OnPropertyChanged("KeyId");
            }
        }

        /// <summary>
        /// A name longer than 128 characters keeps only its first 128; a 200-character name becomes
        /// its first 128 characters. Null and empty values are stored unchanged.
        /// </summary>
        public string KeyName
        {
            get { return _keyName; }
            set 
            {
                // check for max characters allowed in Header 128
                if (!string.IsNullOrEmpty(value) && (value.Length > 128))
                {
                    _keyName = value.Substring(0, 128);
                }
                else
                {
                    _keyName = value;
                }

                OnPropertyChanged("KeyName");
            }
        }

        public UInt64 KeyPosition
        {
            get { return _keyPosition; }
            set 
            {
                _keyPosition = value;
                OnPropertyChanged("KeyPosition");
            }
        }

        public UInt64 KeyRemaining
        {
            // The field is recomputed and overwritten on every read, so a value given to the
            // setter is replaced before it can be returned; only the notification it raises is
            // seen.
            get 
            {
                _keyRemaining = _keySize > 0 ? (_keySize - _keyPosition) : 0;
                return _keyRemaining;
            }
            set 
            {
                _keyRemaining = value;
                OnPropertyChanged("KeyRemaining");
            }
        }

        public UInt64 KeySize
        {
            get { return _keySize; }
            set 
            {
                _keySize = value;
                OnPropertyChanged("KeySize");
            }
        }

        public string LastAccess
        {
            get { return _lastAccess; }
            set { _lastAccess = value; OnPropertyChanged("LastAccess"); }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Copying the delegate to a local before the null check means a subscriber removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region ISerializable
        /// <summary>
        /// Entry names must match those the serialization constructor reads. KeyRemaining is
        /// written through its getter, so the saved value is always recomputed from size and
        /// position.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // save data
            info.AddValue("CreatorID", this.CreatorID);
            info.AddValue("CreatedOn", this.CreatedOn);
            info.AddValue("KeyPosition", this.KeyPosition);
            info.AddValue("KeyId", this.KeyId);
            info.AddValue("KeyName", this.KeyName);
            info.AddValue("KeyRemaining", this.KeyRemaining);
            info.AddValue("KeySize", this.KeySize);
            info.AddValue("LastAccess", this.LastAccess);
        }
        #endregion
    }
}
