/*
 * Holds the display data of one stored video: asset id, name, read URL, size, creation time and
 * link expiry. It raises PropertyChanged when a value changes, so listeners can react. Every
 * setter except EndDate skips the event when the new value equals the old one. ToString shows a
 * short not-converted message when there is no Url, and otherwise lists creation time, expiry and
 * size.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using TALVEVO.MediaStorage.Annotations;

namespace TALVEVO.MediaStorage.VideoStorage
{
    public class AzureVideoData : INotifyPropertyChanged
    {
        private DateTime _creationTime;

        private DateTime _endDate;

        private string _fileName;

        private string _id;

        private long _size;

        private string _url;

        /// <summary>
        /// Unlike the other setters, raises PropertyChanged even when the same value is assigned
        /// again.
        /// </summary>
        public DateTime EndDate
        {
            get => _endDate;
            set
            {
                _endDate = value;
                OnPropertyChanged();
            }
        }

        public string Id
        {
            get => _id;
            set
            {
                if (value == _id) return;
                _id = value;
                OnPropertyChanged();
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                if (value == _fileName) return;
                _fileName = value;
                OnPropertyChanged();
            }
        }

        public string Url
        {
            get => _url;
            set
            {
                if (value == _url) return;
                _url = value;
                OnPropertyChanged();
            }
        }

        public long Size
        {
            get => _size;
            set
            {
                if (value == _size) return;
                _size = value;
                OnPropertyChanged();
            }
        }

        public DateTime CreationTime
        {
            get => _creationTime;
            set
            {
                if (value.Equals(_creationTime)) return;
                _creationTime = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // An empty Url marks an asset without a usable read link, so only the name and a
            // status text are shown.
            if (string.IsNullOrEmpty(Url))
                return FileName + ": Nicht fertig konvertiert";
            return FileName + "Erzeugt: " + CreationTime + " Ablauf am: " + EndDate + " Größe:" + Size;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
