// Stand-in for the single-instance helper WindowsRecipes.TaskbarSingleInstance: the first instance owns a named mutex and listens on a named pipe; a further one hands its arguments over and exits.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

[assembly: InternalsVisibleTo("EvlaLinConfigurator.Tests")]

namespace WindowsRecipes.TaskbarSingleInstance
{
    /// <summary>
    /// Keeps one instance of a program per user. Disposing the manager of the first instance
    /// ends its single-instance handling: the mutex is released and the pipe closed.
    /// </summary>
    public sealed class SingleInstanceManager : IDisposable
    {
        /// <summary>
        /// How long a further instance waits for the first one to take its arguments, in ms.
        /// </summary>
        private const int CONNECT_TIMEOUT = 5000;

        private readonly SingleInstanceManagerSetup _Setup;
        private readonly string _Name;
        private Mutex _Mutex;
        private readonly bool _IsFirstInstance;
        private Thread _Listener;
        private volatile bool _IsDisposed;

        internal SingleInstanceManager(SingleInstanceManagerSetup Setup)
        {
            _Setup = Setup;
            // One name per program and user: the mutex is per session, the pipe per machine.
            _Name = Setup.ApplicationId + "." + Environment.UserName;

            bool CreatedNew;
            _Mutex = new Mutex(true, _Name, out CreatedNew);
            _IsFirstInstance = CreatedNew;
        }

        internal bool IsFirstInstance
        {
            get { return _IsFirstInstance; }
        }

        /// <summary>
        /// In the first instance, starts listening for further instances and returns the manager.
        /// In a further instance, hands this process's command line to the first one and exits
        /// the process with the setup's ExitCode.
        /// </summary>
        public static SingleInstanceManager Initialize(SingleInstanceManagerSetup Setup)
        {
            if (Setup == null)
            {
                throw new ArgumentNullException("Setup");
            }

            SingleInstanceManager Manager = new SingleInstanceManager(Setup);
            if (Manager.IsFirstInstance)
            {
                Manager.Listen();
                return Manager;
            }

            Manager.Deliver(Environment.GetCommandLineArgs());
            Manager.Dispose();
            Environment.Exit(Setup.ExitCode);
            return null;
        }

        /// <summary>
        /// Sends the arguments to the first instance; a failure goes to DelivaryFailureNotification.
        /// </summary>
        internal void Deliver(string[] Args)
        {
            try
            {
                using (NamedPipeClientStream Client = new NamedPipeClientStream(".", _Name, PipeDirection.Out))
                {
                    Client.Connect(CONNECT_TIMEOUT);
                    BinaryWriter Writer = new BinaryWriter(Client, Encoding.UTF8);
                    Writer.Write(Args.Length);
                    foreach (string Arg in Args)
                    {
                        Writer.Write(Arg ?? string.Empty);
                    }

                    Writer.Flush();
                }
            }
            catch (Exception ex)
            {
                NotifyFailure(ex);
            }
        }

        private void Listen()
        {
            _Listener = new Thread(ListenLoop);
            _Listener.IsBackground = true;
            _Listener.Name = "SingleInstanceManager";
            _Listener.Start();
        }

        private void ListenLoop()
        {
            while (!_IsDisposed)
            {
                try
                {
                    using (NamedPipeServerStream Server = new NamedPipeServerStream(_Name, PipeDirection.In, 1))
                    {
                        Server.WaitForConnection();
                        if (_IsDisposed)
                        {
                            return;
                        }

                        BinaryReader Reader = new BinaryReader(Server, Encoding.UTF8);
                        string[] Args = new string[Reader.ReadInt32()];
                        for (int i = 0; i < Args.Length; i++)
                        {
                            Args[i] = Reader.ReadString();
                        }

                        Handle(Args);
                    }
                }
                catch (Exception ex)
                {
                    if (!_IsDisposed)
                    {
                        NotifyFailure(ex);
                    }
                }
            }
        }

        private void Handle(string[] Args)
        {
            if (_Setup.ArgumentsHandler == null)
            {
                return;
            }

            if (_Setup.ArgumentsHandlerInvoker != null)
            {
                _Setup.ArgumentsHandlerInvoker.Invoke(_Setup.ArgumentsHandler, Args);
            }
            else
            {
                _Setup.ArgumentsHandler(Args);
            }
        }

        private void NotifyFailure(Exception ex)
        {
            if (_Setup.DelivaryFailureNotification != null)
            {
                _Setup.DelivaryFailureNotification(ex);
            }
        }

        public void Dispose()
        {
            if (_IsDisposed)
            {
                return;
            }

            _IsDisposed = true;

            if (_Listener != null)
            {
                // A connection of our own wakes the listener from its wait, so that it sees the
                // flag and ends.
                try
                {
                    using (NamedPipeClientStream Client = new NamedPipeClientStream(".", _Name, PipeDirection.Out))
                    {
                        Client.Connect(CONNECT_TIMEOUT);
                    }
                }
                catch (Exception)
                {
                    // The listener already ended.
                }

                _Listener.Join(CONNECT_TIMEOUT);
            }

            if (_IsFirstInstance)
            {
                try
                {
                    _Mutex.ReleaseMutex();
                }
                catch (ApplicationException)
                {
                    // Released from another thread than the one that took it; closing the handle
                    // below abandons it.
                }
            }

            _Mutex.Dispose();
            _Mutex = null;
        }
    }
}
