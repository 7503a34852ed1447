namespace RaldeVik.Teacher
{
    /// <summary>
    /// The pages the web popup shows, and the answer it hands back: Result is true when the user
    /// agreed (only asked when AskForAgree).
    /// </summary>
    public class PopupWebPageData
    {
        public PopupWebPageData(PopupWebPageType type, bool askForAgree, params string[] urls)
        {
            Type = type;
            AskForAgree = askForAgree;
            Urls = urls;
        }

        public PopupWebPageType Type { get; }

        public bool AskForAgree { get; }

        public string[] Urls { get; }

        public bool Result { get; set; }
    }
}
