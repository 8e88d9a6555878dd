#region using
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
#endregion
namespace Ralbevel.InstanceManager
{
    /// <summary>
    /// Keeps one running process per name. The first one owns a named mutex and listens on a
    /// named pipe; every later start writes its command line to that pipe and is told to end.
    /// </summary>
    public static class ApplicationInstanceManager
    {
        // how long a later start waits for the first instance's pipe
        private const int c_iConnectTimeout = 5000;

        // kept referenced for the life of the process, so the name stays taken
        private static Mutex m_mutex = null;

        /// <summary>
        /// Returns true for the first process of this name; its callback is raised on a
        /// background thread with the command line of every later start. A later start hands
        /// its command line to the first process and gets false.
        /// </summary>
        public static bool CreateSingleInstance(string sName, EventHandler<InstanceCallbackEventArgs> callback)
        {
            // a Mutex name is per session, a pipe name per machine: the user name keeps the pipe
            // of another user's instance apart
            string sPipeName = sName + "_" + Environment.UserName;

            bool bCreatedNew;
            Mutex mutex = new Mutex(false, sName, out bCreatedNew);
            if (!bCreatedNew)
            {
                // a first instance exists (in another process, or already in this one)
                mutex.Close();
                SendCommandLine(sPipeName, Environment.GetCommandLineArgs());
                return false;
            }
            m_mutex = mutex;

            // the first pipe is made here, so a later start can connect from now on
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(sPipeName, PipeDirection.In, 1);
            Thread listener = new Thread(() => Listen(sPipeName, pipeServer, callback));
            listener.IsBackground = true;
            listener.Start();
            return true;
        }

        private static void SendCommandLine(string sPipeName, string[] aArgs)
        {
            try
            {
                using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", sPipeName, PipeDirection.Out))
                {
                    pipeClient.Connect(c_iConnectTimeout);
                    BinaryWriter writer = new BinaryWriter(pipeClient);
                    writer.Write(aArgs.Length);
                    foreach (string sArg in aArgs)
                    {
                        writer.Write(sArg);
                    }
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                // the first instance is ending or hangs: this start ends anyway
                System.Diagnostics.Trace.WriteLine("ApplicationInstanceManager: command line not handed on: " + ex.Message);
            }
        }

        // one connection per later start; a new pipe waits for the next one
        private static void Listen(string sPipeName, NamedPipeServerStream pipeServer, EventHandler<InstanceCallbackEventArgs> callback)
        {
            while (true)
            {
                string[] aArgs = null;
                try
                {
                    pipeServer.WaitForConnection();
                    BinaryReader reader = new BinaryReader(pipeServer);
                    aArgs = new string[reader.ReadInt32()];
                    for (int i = 0; i < aArgs.Length; i++)
                    {
                        aArgs[i] = reader.ReadString();
                    }
                }
                catch (Exception ex)
                {
                    // a start that broke off while writing hands nothing on
                    System.Diagnostics.Trace.WriteLine("ApplicationInstanceManager: command line not received: " + ex.Message);
                    aArgs = null;
                }
                pipeServer.Dispose();
                // the next pipe is made before the callback, which may wait for the UI thread
                pipeServer = new NamedPipeServerStream(sPipeName, PipeDirection.In, 1);

                if (aArgs != null && callback != null)
                {
                    callback(null, new InstanceCallbackEventArgs(aArgs));
                }
            }
        }
    }
}
