namespace RaldeVik.Teacher
{
    /// <summary>
    /// What the scanner popup hands back: the kind of code it scanned for and the text read.
    /// </summary>
    public class CodeResult
    {
        public QRCodeType CodeType { get; set; }

        public string CodeContent { get; set; }
    }
}
