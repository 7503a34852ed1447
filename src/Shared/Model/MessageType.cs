/*
 * Message kinds with fixed, gapped codes: Unknown is -1, Text is the zero default, All is 101.
 */
namespace RaldeVik.Shared.Model
{
    public enum MessageType
    {
        Unknown = -1,
        Text = 0,
        Image = 1,
        Audio = 2,
        Video = 3,
        Location = 4,
        Notification = 5,
        File = 6,
        AvChat = 7,
        Tip = 10,
        System = 99,
        Custom = 100,
        All = 101,
    }
}
