// Stands in for the Ixnovik back end: runs the stand-in server until Ctrl-C, taking the back
// office's lines from standard input or from the file given with --commands.
// Usage: dotnet run --project stubs/Server [-- --https-port N --mqtt-port N --data FILE --certs DIR
//        --state FILE --commands FILE]
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ixnovik.StubServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            var server = new StubServer { Log = Console.WriteLine };
            string commands = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--https-port": server.HttpsPort = int.Parse(args[i + 1]); break;
                    case "--mqtt-port": server.MqttPort = int.Parse(args[i + 1]); break;
                    case "--data": server.DataFile = args[i + 1]; break;
                    case "--certs": server.CertificateDirectory = args[i + 1]; break;
                    case "--state": server.StateFile = args[i + 1]; break;
                    case "--commands": commands = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }

            var stop = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = context => { context.Cancel = true; stop.Set(); };
            using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);

            server.StateFile = server.StateFile ?? Path.Combine(server.CertificateDirectory, "state.json");
            server.Start();
            var backOffice = new BackOffice(server);
            new Thread(() => { if (commands == null) backOffice.Read(Console.In); else backOffice.Follow(commands); }) { IsBackground = true }.Start();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
