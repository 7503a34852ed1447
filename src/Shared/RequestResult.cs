namespace RaldeVik.Shared
{
    /// <summary>
    /// A server reply. Data is the reply's text: the message on failure, the value's JSON text (or
    /// the string itself) on success.
    /// </summary>
    public class RequestResult
    {
        public RequestResultCode Code { get; set; }

        public object Data { get; set; }
    }
}
