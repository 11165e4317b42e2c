using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests.WaveImportLib
{
    /// <summary>
    /// A tiny SMTP listener on 127.0.0.1 that keeps each mail's raw text (quoted-printable soft
    /// breaks and escapes undone). SmtpClient(host) takes its port from the configuration file, so
    /// code that sends mail runs in an app domain whose configuration names the listener's port.
    /// </summary>
    public sealed class MailSink : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<AppDomain> domains = new List<AppDomain>();
        private readonly string configPath = Path.GetTempFileName();
        public readonly List<string> Mails = new List<string>();

        public MailSink()
        {
            listener.Start();
            File.WriteAllText(configPath, "<configuration><system.net><mailSettings><smtp><network host=\"127.0.0.1\" port=\"" +
                ((IPEndPoint)listener.LocalEndpoint).Port + "\" /></smtp></mailSettings></system.net></configuration>");
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Creates T in an app domain that sends its mail here.
        /// </summary>
        public T Create<T>() where T : MarshalByRefObject
        {
            var domain = AppDomain.CreateDomain("mail" + domains.Count, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configPath });
            domains.Add(domain);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 sink");
                        for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT");)
                        {
                            if (!line.StartsWith("DATA"))
                            {
                                writer.WriteLine("250 ok");
                                continue;
                            }
                            writer.WriteLine("354 go on");
                            var mail = new StringBuilder();
                            for (string text; (text = reader.ReadLine()) != ".";)
                                mail.Append(text).Append("\r\n");
                            var decoded = Regex.Replace(mail.ToString().Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
                            lock (Mails)
                                Mails.Add(decoded);
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            foreach (var domain in domains)
                AppDomain.Unload(domain);
            listener.Stop();
            File.Delete(configPath);
        }
    }
}
