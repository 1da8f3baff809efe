namespace QECommon
{
    /// <summary>
    /// A settings file of properties, as the service's device profiles keep them.
    /// </summary>
    public class Profile : QEService.DeviceProfile
    {
    }
}
