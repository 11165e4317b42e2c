// Stand-in for Perforce's .NET API (namespace Perforce.P4): connections, raw commands with tagged
// results, file specs and errors, over the depot engine of the p4 stand-in (stubs/p4), so that
// what the p4 program and the asset-manager stand-in write is seen here.
using System;
using System.Collections.Generic;
using System.Linq;
using P4Stub;

namespace Perforce.P4
{
    /// <summary>Command flags: "-c" → "5"; a switch without an argument has a null value.</summary>
    public class Options : Dictionary<string, string>
    {
    }

    /// <summary>A server address; for the stand-in, the depot folder (what P4PORT names).</summary>
    public class ServerAddress
    {
        public ServerAddress(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }
    }

    public class Server
    {
        public Server(ServerAddress address)
        {
            Address = address;
        }

        public ServerAddress Address { get; private set; }
    }

    public class Client
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A connection to a server as a user and workspace; what is not set comes from the P4PORT,
    /// P4USER and P4CLIENT settings.
    /// </summary>
    public class Connection
    {
        public Connection(Server server)
        {
            Server = server;
        }

        public Server Server { get; private set; }
        public string UserName { get; set; }
        public Client Client { get; set; }

        internal P4Settings Settings()
        {
            var settings = P4Settings.Load();
            if (Server != null && Server.Address != null && !string.IsNullOrEmpty(Server.Address.Uri))
                settings.Port = Server.Address.Uri;
            if (!string.IsNullOrEmpty(UserName))
                settings.User = UserName;
            if (Client != null && !string.IsNullOrEmpty(Client.Name))
                settings.Client = Client.Name;
            return settings;
        }
    }

    /// <summary>One raw command: its flags come from the options passed to Run, then its arguments.</summary>
    public class P4Command
    {
        private readonly Connection connection;
        private readonly string command;
        private readonly bool tagged;
        private readonly string[] args;

        public P4Command(Connection connection, string command, bool tagged, params string[] args)
        {
            this.connection = connection;
            this.command = command;
            this.tagged = tagged;
            this.args = args ?? new string[0];
        }

        /// <summary>Input for the command (the form read by "-i").</summary>
        public string DataSet { get; set; }

        public P4CommandResult Run(Options options)
        {
            var arguments = new List<string>();
            foreach (var option in options ?? new Options())
            {
                arguments.Add(option.Key);
                if (option.Value != null)
                    arguments.Add(option.Value);
            }
            arguments.AddRange(args);
            var result = new Engine(connection.Settings()).Run(command, arguments, DataSet);
            var errors = new P4ClientErrorList();
            errors.AddRange(result.Errors.Select(e => new P4ClientError(ErrorSeverity.E_FAILED, e)));
            errors.AddRange(result.Warnings.Select(e => new P4ClientError(ErrorSeverity.E_WARN, e)));
            TaggedObjectList tags = null;
            if (tagged && result.Records.Count > 0)
            {
                tags = new TaggedObjectList();
                foreach (var record in result.Records)
                {
                    var tag = new TaggedObject();
                    foreach (var field in record)
                        tag[field.Key] = field.Value;
                    tags.Add(tag);
                }
            }
            return new P4CommandResult(result.Errors.Count == 0, tags, errors);
        }
    }

    public class P4CommandResult
    {
        public P4CommandResult(bool success, TaggedObjectList taggedOutput, P4ClientErrorList errorList)
        {
            Success = success;
            TaggedOutput = taggedOutput;
            ErrorList = errorList;
        }

        public bool Success { get; private set; }
        public TaggedObjectList TaggedOutput { get; private set; }
        public P4ClientErrorList ErrorList { get; private set; }
    }

    public class TaggedObject : Dictionary<string, string>
    {
    }

    public class TaggedObjectList : List<TaggedObject>
    {
    }

    public enum ErrorSeverity
    {
        E_WARN,
        E_FAILED
    }

    public class P4ClientError
    {
        public P4ClientError(ErrorSeverity severity, string message)
        {
            SeverityLevel = severity;
            ErrorMessage = message;
        }

        public ErrorSeverity SeverityLevel { get; private set; }
        public string ErrorMessage { get; private set; }
    }

    public class P4ClientErrorList : List<P4ClientError>
    {
    }

    /// <summary>A failed command, with the messages it gave.</summary>
    public class P4Exception : Exception
    {
        public P4Exception(P4ClientErrorList errors)
            : base(string.Join("\n", errors.Where(e => e.SeverityLevel == ErrorSeverity.E_FAILED).Select(e => e.ErrorMessage)))
        {
        }
    }
}
