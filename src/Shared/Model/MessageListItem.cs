using System.ComponentModel;
using Newtonsoft.Json;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// One conversation of the message list, as the messaging service reports it.
    /// </summary>
    public class MessageListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("session_id")]
        public string SessionId { get; set; }

        [JsonProperty("message_type")]
        public SessionType MessageType { get; set; }

        /// <summary>
        /// The id of the server data the message is about (a request or a server message); may be empty.
        /// </summary>
        [JsonProperty("attach_data")]
        public string AttachData { get; set; }

        public string Avatar { get; set; }

        [JsonProperty("from_name")]
        public string FromName { get; set; }

        /// <summary>
        /// Unix seconds.
        /// </summary>
        [JsonProperty("from_time")]
        public long FromTime { get; set; }

        private string _outline;
        public string Outline
        {
            get => _outline;
            set
            {
                if (_outline == value)
                    return;
                _outline = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Outline)));
            }
        }

        private bool _isUnread;
        [JsonProperty("is_unread")]
        public bool IsUnread
        {
            get => _isUnread;
            set
            {
                if (_isUnread == value)
                    return;
                _isUnread = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUnread)));
            }
        }
    }
}
