namespace UNCObject
{
    /// <summary>
    /// What UNCServer.exe serves through .NET Remoting; it is implemented there.
    /// </summary>
    public interface Connector
    {
        void DoEvent(UNCAction action, string argument);
    }

    public enum UNCAction
    {
        OPEN_HTML
    }
}
