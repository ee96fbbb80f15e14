/*
 * Starts the relay socket server by running start_rsocket.bat through the command interpreter
 * named by ComSpec, with no window, on a background task. The result passed to the callback says
 * only whether the process could be started, not whether the server is ready, which is why the
 * client retries its connection afterwards.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace RelaySocketClient
{
    class CRelaySocketClientLauncher
    {
        private const String COMMAND = "start_rsocket.bat";
        
        /// <summary>Launch rsocket server client asynchronously.</summary>
        public void LaunchASync(DLaunchCallback callback)
        {
            Task.Factory.StartNew(
                delegate ()
                {
                    bool r = Launch();
                    if (callback != null)
                    {
                        callback(r);
                    }
                }
                );
        }

        bool Launch()
        {
            bool result = true;
            using (Process p = new Process())
            {
                p.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.RedirectStandardInput = false;
                p.StartInfo.CreateNoWindow = true;
                // /c makes the interpreter run the batch file and then exit.
                p.StartInfo.Arguments = "/c " + COMMAND;
                try
                {
                    p.Start();
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
