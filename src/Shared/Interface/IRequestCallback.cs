namespace RaldeVik.Shared.Interface
{
    /// <summary>
    /// The outcome of a messaging-service request.
    /// </summary>
    public interface IRequestCallback
    {
        void OnSuccess(object obj);

        void OnFailed(int code);

        void OnException(string ex);
    }
}
