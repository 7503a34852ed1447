namespace RaldeVik.Shared
{
    /// <summary>
    /// The "code" of a server reply. Error also stands for a request that never got a reply.
    /// </summary>
    public enum RequestResultCode
    {
        Success = 0,
        Error = 1,
        ErrorParam = 2,
        NeeConfirm = 3,
    }
}
