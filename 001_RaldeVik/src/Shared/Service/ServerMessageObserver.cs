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
        /// Called by the messaging service for each server message; data is the subject's id.
        /// </summary>
        public void OnServerMessage(ImMessageType type, ImMessageSubType subType, string data)
        {
            if (type == ImMessageType.Server && subType == ImMessageSubType.ClassStudentUpdate && int.TryParse(data, out int classId))
            {
                ClassStudentUpdated?.Invoke(classId);
            }
        }
    }
}
