/*
 * Tells system messages (1) from user messages (2); the zero default names neither.
 */
namespace RaldeVik.Shared.Model.DB
{
    public enum ServerMessageType
    {
        System = 1,
        User = 2,
    }
}
