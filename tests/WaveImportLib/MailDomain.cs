using System;
using System.IO;
using Tests.CommitWatcher;

namespace Tests.WaveImportLib
{
    /// <summary>
    /// SmtpClient(host) takes its port from the configuration file, so code that sends mail runs in
    /// an app domain whose configuration names the sink's port.
    /// </summary>
    public sealed class MailDomain : IDisposable
    {
        private readonly string configPath = Path.GetTempFileName();
        private readonly AppDomain domain;

        public MailDomain(SmtpSink sink)
        {
            File.WriteAllText(configPath, "<configuration><system.net><mailSettings><smtp><network host=\"127.0.0.1\" port=\"" +
                sink.Port + "\" /></smtp></mailSettings></system.net></configuration>");
            domain = AppDomain.CreateDomain("mail", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configPath });
        }

        /// <summary>
        /// Creates T in the app domain.
        /// </summary>
        public T Create<T>() where T : MarshalByRefObject
        {
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public void Dispose()
        {
            AppDomain.Unload(domain);
            File.Delete(configPath);
        }
    }
}
