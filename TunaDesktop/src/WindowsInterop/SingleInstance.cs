using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace TunaDesktop.WindowsInterop
{
    /// <summary>
    /// Lets one instance of the application run per user. The first process owns a named mutex and
    /// listens on a named pipe; a later process sends its command-line arguments through the pipe
    /// and is told to exit.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static string channelName;

        /// <summary>
        /// True in the first process. A later process hands its arguments to the first one, which
        /// calls SignalExternalCommandLineArgs on its dispatcher, and gets false.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // One instance per user session
            string applicationIdentifier = uniqueName + Environment.UserName;
            channelName = applicationIdentifier + ":SingleInstanceIPCChannel";

            IList<string> commandLineArgs = NativeMethods.CommandLineToArgvW(Environment.CommandLine);

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                var listener = new Thread(ListenForArguments) { IsBackground = true, Name = "SingleInstance" };
                listener.Start();
            }
            else
            {
                SignalFirstInstance(commandLineArgs);
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", channelName, PipeDirection.Out))
                {
                    pipe.Connect(3000);
                    using (var writer = new StreamWriter(pipe))
                    {
                        foreach (string arg in args)
                            writer.WriteLine(arg);
                    }
                }
            }
            catch (Exception)
            {
                // The first instance is not listening (yet); this process exits anyway.
            }
        }

        /// <summary>
        /// Runs on a background thread of the first process: one pipe connection per later launch,
        /// one argument per line.
        /// </summary>
        private static void ListenForArguments()
        {
            while (true)
            {
                var args = new List<string>();
                using (var pipe = new NamedPipeServerStream(channelName, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    using (var reader = new StreamReader(pipe))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            args.Add(line);
                    }
                }

                var application = Application.Current as TApplication;
                if (application != null)
                {
                    application.Dispatcher.BeginInvoke(
                        (Func<IList<string>, bool>)application.SignalExternalCommandLineArgs, args);
                }
            }
        }
    }
}
