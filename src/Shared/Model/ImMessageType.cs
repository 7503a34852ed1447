/*
 * Message type enum with one member, Server, fixed at 10; the zero default names none.
 */
namespace RaldeVik.Shared.Model
{

    public enum ImMessageType
    {
        Server = 10,
    }
}
