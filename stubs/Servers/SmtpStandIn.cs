// Stand-in for the mail server: a small SMTP server (EHLO/HELO, AUTH LOGIN or PLAIN, MAIL, RCPT,
// DATA, RSET, NOOP, QUIT, no TLS) that writes each message it receives to a folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandIns
{
    public sealed class SmtpStandIn : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string folder;

        private SmtpStandIn(int port, string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public static IDisposable Start(int port, string folder)
        {
            return new SmtpStandIn(port, folder);
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var envelope = new StringBuilder();
                writer.WriteLine("220 127.0.0.1 stand-in SMTP ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                            writer.WriteLine("250-127.0.0.1");
                            writer.WriteLine("250 AUTH LOGIN PLAIN");
                            break;
                        case "AUTH":
                            string[] parts = line.Split(' ');
                            if (parts.Length > 1 && parts[1].ToUpperInvariant() == "LOGIN")
                            {
                                writer.WriteLine("334 VXNlcm5hbWU6");
                                envelope.AppendLine("User: " + Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadLine())));
                                writer.WriteLine("334 UGFzc3dvcmQ6");
                                reader.ReadLine();
                            }
                            else if (parts.Length == 2)
                            {
                                writer.WriteLine("334 ");
                                reader.ReadLine();
                            }
                            writer.WriteLine("235 Authentication successful");
                            break;
                        // MAIL and RCPT are accepted in any order and with any address, unlike a
                        // real server, which answers 503 to commands sent out of sequence.
                        case "MAIL":
                        case "RCPT":
                            envelope.AppendLine(line);
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                            File.WriteAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".eml"), envelope + Environment.NewLine + data);
                            envelope.Clear();
                            writer.WriteLine("250 OK message stored");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        case "HELO":
                        case "RSET":
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
