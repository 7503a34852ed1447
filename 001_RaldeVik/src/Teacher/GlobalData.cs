using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RaldeVik.Shared.Model;

namespace RaldeVik.Teacher
{
    /// <summary>
    /// What the screens of one signed-in user share: the message sessions and their badges, and
    /// the head image and name shown on the class tab.
    /// </summary>
    public class GlobalData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public static GlobalData Current { get; private set; } = new GlobalData();

        /// <summary>
        /// Starts the data of a new sign-in; the pages built after it bind to the new instance.
        /// </summary>
        public static void Init()
        {
            Current = new GlobalData();
        }

        public ObservableCollection<MessageListItem> MessageList { get; } = new ObservableCollection<MessageListItem>();

        public GlobalData()
        {
            // Sessions that come or go change the unread count.
            MessageList.CollectionChanged += (sender, e) => UpdateNewMessageCount();
        }

        private int _commonMessageBadge;
        /// <summary>
        /// The dean's pending class requests.
        /// </summary>
        public int CommonMessageBadge
        {
            get => _commonMessageBadge;
            set
            {
                if (_commonMessageBadge == value)
                    return;
                _commonMessageBadge = value;
                RaisePropertyChanged(nameof(CommonMessageBadge));
            }
        }

        private int _newMessageCount;
        /// <summary>
        /// The unread sessions of MessageList.
        /// </summary>
        public int NewMessageCount
        {
            get => _newMessageCount;
            set
            {
                if (_newMessageCount == value)
                    return;
                _newMessageCount = value;
                RaisePropertyChanged(nameof(NewMessageCount));
            }
        }

        private string _currentHeadImage = "default_avatar.png";
        public string CurrentHeadImage
        {
            get => _currentHeadImage;
            set
            {
                if (string.Equals(_currentHeadImage, value))
                    return;
                _currentHeadImage = value;
                RaisePropertyChanged(nameof(CurrentHeadImage));
            }
        }

        private string _currentUserName;
        public string CurrentUserName
        {
            get => _currentUserName;
            set
            {
                if (string.Equals(_currentUserName, value))
                    return;
                _currentUserName = value;
                RaisePropertyChanged(nameof(CurrentUserName));
            }
        }

        /// <summary>
        /// The messaging service hands over no stored sessions (IMessagingManager has no member for
        /// them), so the sessions are those this list holds; the unread count is taken from them.
        /// </summary>
        public void LoadMessageData()
        {
            UpdateNewMessageCount();
        }

        /// <summary>
        /// The session was deleted or its request handled: it leaves the list.
        /// </summary>
        public void RaiseSessionRemoved(string sessionId)
        {
            var item = MessageList.FirstOrDefault(x => x.SessionId == sessionId);
            if (item != null)
                MessageList.Remove(item);
        }

        /// <summary>
        /// The session was read: it stays in the list, no longer unread.
        /// </summary>
        public void RaiseReadMessage(string sessionId)
        {
            var item = MessageList.FirstOrDefault(x => x.SessionId == sessionId);
            if (item != null)
                item.IsUnread = false;
            UpdateNewMessageCount();
        }

        private void UpdateNewMessageCount()
        {
            NewMessageCount = MessageList.Count(x => x.IsUnread);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
