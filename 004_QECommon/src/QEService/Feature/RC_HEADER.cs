namespace QEService.Feature
{
    /// <summary>
    /// Header of a remote-control JSON message; the messages carry it empty.
    /// </summary>
    public class RC_HEADER
    {
    }
}
