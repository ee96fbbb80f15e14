/*
 * Tracks one remote session's process together with its id, name and connection status. Disconnect
 * kills a process that is still running, and both Dispose and the finalizer release the Process
 * object.
 */
using System;
using System.Diagnostics;

namespace Solriro.Cloud
{
    public class RemoteSession : IDisposable
    {
        public Process Process { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public SessionStatus Status { get; set; }
        public enum SessionStatus : int
        {
            Connecting,
            Start,
            Error,
            End
        }
        public void Disconnect()
        {
            // A process that has already exited is neither killed nor closed.
            if (!Process.HasExited)
            {
                Process.Kill();
                Process.Close();
            }
        }
        ~RemoteSession()
        {
            if (Process != null)
            {
                Process.Dispose();
            }
        }
        public void Dispose()
        {
            Process.Dispose();
        }
    }
}
