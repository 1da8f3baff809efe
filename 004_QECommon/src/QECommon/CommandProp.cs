namespace QECommon
{
    // A command without parameter: the client executes it, the service listens to it.
    public class CommandProp<_Property> : ServiceListenedCProp<_Property>
    {
    }
}
