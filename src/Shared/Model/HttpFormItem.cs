using System.IO;

namespace RaldeVik.Shared.Model
{
    /// <summary>
    /// One part of a multipart form: a file when FileContent is set, else the text Value.
    /// </summary>
    public class HttpFormItem
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string FileName { get; set; }

        public Stream FileContent { get; set; }
    }
}
