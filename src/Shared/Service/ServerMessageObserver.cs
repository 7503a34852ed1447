using System;
using RaldeVik.Shared.Model;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// Turns the server's messages that arrive through the messaging service into events.
    /// </summary>
    public class ServerMessageObserver
    {
        /// <summary>
        /// The students of the class with this id changed.
        /// </summary>
        public event Action<int> ClassStudentUpdated;

        /// <summary>
        /// A session of the message list (a notice, or a class request for the dean) arrived or changed.
        /// </summary>
        public event Action<MessageListItem> SessionUpdated;

        /// <summary>
        /// The app removed the session: the messaging service forgets it too.
        /// </summary>
        public event Action<string> SessionRemoved;

        /// <summary>
        /// Called by the messaging service for each server message; data is the subject's id.
        /// </summary>
        public void OnServerMessage(ImMessageType type, ImMessageSubType subType, string data)
        {
            if (type == ImMessageType.Server && subType == ImMessageSubType.ClassStudentUpdate && int.TryParse(data, out int classId))
            {
                ClassStudentUpdated?.Invoke(classId);
            }
        }

        /// <summary>
        /// Called by the messaging service for each session that arrives or changes.
        /// </summary>
        public void OnSession(MessageListItem session) => SessionUpdated?.Invoke(session);

        /// <summary>
        /// Called by the app when a session leaves its list.
        /// </summary>
        public void RemoveSession(string sessionId) => SessionRemoved?.Invoke(sessionId);
    }
}
