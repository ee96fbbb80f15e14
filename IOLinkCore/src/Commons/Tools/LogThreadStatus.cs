namespace IOLinkCore.Commons.Tools
{
    /// <summary>
    /// log thread status
    /// </summary>
    internal enum LogThreadStatus
    {
        // wait status
        Wait = 0,

        // start log thread
        Start = 1,

        // end log thread
        End = 2
    }
}
