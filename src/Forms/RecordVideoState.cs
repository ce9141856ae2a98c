namespace LansaLin.Forms
{
    public enum RecordVideoState
    {
        Recording,
        Encoding,
        Sending
    }
}
