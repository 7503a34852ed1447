namespace RaldeVik.Shared.Interface
{
    public interface IShareManager
    {
        IShareManager ShareManager { get; set; }

        /// <summary>
        /// Shares a screenshot saved under the given file name.
        /// </summary>
        bool ShareMessage(string fileName);
    }
}
