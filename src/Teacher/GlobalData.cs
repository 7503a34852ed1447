using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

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

        private static ServerMessageObserver Observer => DependencyService.Get<IMessagingManager>().MessageObserver as ServerMessageObserver;

        /// <summary>
        /// The sessions come from the messaging service's observer, which delivers each one as it
        /// arrives or changes; the unread count is taken from them.
        /// </summary>
        public void LoadMessageData()
        {
            Observer.SessionUpdated -= Observer_SessionUpdated;
            Observer.SessionUpdated += Observer_SessionUpdated;
            UpdateNewMessageCount();
        }

        /// <summary>
        /// A changed session keeps its place; a new one goes on top.
        /// </summary>
        private void Observer_SessionUpdated(MessageListItem session)
        {
            var item = MessageList.FirstOrDefault(x => x.SessionId == session.SessionId);
            if (item != null)
                MessageList[MessageList.IndexOf(item)] = session;
            else
                MessageList.Insert(0, session);
        }

        /// <summary>
        /// The session was deleted or its request handled: it leaves the list and the messaging
        /// service.
        /// </summary>
        public void RaiseSessionRemoved(string sessionId)
        {
            var item = MessageList.FirstOrDefault(x => x.SessionId == sessionId);
            if (item != null)
                MessageList.Remove(item);
            Observer.RemoveSession(sessionId);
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
