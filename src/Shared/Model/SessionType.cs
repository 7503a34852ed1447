/*
 * Session kinds: P2P is the zero default, Team is 1, and two special kinds sit at 10001 and 10002.
 */
namespace RaldeVik.Shared.Model
{
    public enum SessionType
    {
        P2P = 0,
        Team = 1,
        SystemNotify = 10001,
        RequestAdmin = 10002,
    }
}
