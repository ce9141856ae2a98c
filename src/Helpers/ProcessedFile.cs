namespace LansaLin.Helpers
{
    /// <summary>
    /// The bytes of a capture ready to upload, with their MIME type.
    /// </summary>
    public class ProcessedFile
    {
        public byte[] Content { get; set; }

        public string ContentType { get; set; }
    }
}
