// The stand-in servers for the outside services the till service talks to, on 127.0.0.1:
//   standins.exe smtp <port> <folder>          mail server: writes each message to the folder
//   standins.exe ciaomanager <port> <file>     CiaoManager hotel API: reservations of the file, charges recorded beside it
//   standins.exe vies <port> <file>            VIES checkVat SOAP service answering from a registry file
//   standins.exe central <port> <folder>       central manager: stores what stores send, serves what they import
using System;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: standins.exe smtp|ciaomanager|vies|central <port> <file or folder>");
                return 2;
            }
            int port = int.Parse(args[1]);
            IDisposable server;
            switch (args[0])
            {
                case "smtp": server = SmtpStandIn.Start(port, args[2]); break;
                case "ciaomanager": server = CiaoManagerStandIn.Start(port, args[2]); break;
                case "vies": server = ViesStandIn.Start(port, args[2]); break;
                case "central": server = CentralStandIn.Start(port, args[2]); break;
                default: Console.Error.WriteLine("unknown stand-in " + args[0]); return 2;
            }
            Console.WriteLine(args[0] + " stand-in on 127.0.0.1:" + port);
            using (server) Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
