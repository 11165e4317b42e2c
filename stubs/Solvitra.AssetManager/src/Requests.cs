// Stand-in for the maker's Solvitra.AssetManager.Infrastructure and .Perforce: raw command requests
// (P4RunCmdRequest) run through an asset manager's RequestHandler, with their tagged records.
using System.Collections.Generic;
using System.Linq;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Perforce;

namespace Solvitra.AssetManager.Infrastructure
{
    /// <summary>
    /// Runs requests on the depot engine of the asset manager that owns it.
    /// </summary>
    public class RequestHandler
    {
        private readonly P4Stub.Engine engine;

        public RequestHandler(P4Stub.Engine engine)
        {
            this.engine = engine;
        }

        /// <summary>
        /// Runs the request and fills its Status and RecordSet. A command that reports an error,
        /// or only a warning and no record (e.g. "no such file(s)."), has failed.
        /// </summary>
        public void ActionRequest(P4RunCmdRequest request)
        {
            var result = engine.Run(request.Command, request.Arguments);
            request.RecordSet = new RecordSet(result.Records.Select(r => new Record(r)).ToArray());
            request.Status = result.Errors.Count > 0 || (result.Records.Count == 0 && result.Warnings.Count > 0)
                ? RequestStatus.Failed
                : RequestStatus.Succeeded;
        }
    }
}

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// One command line ("fstat", ["-Ol", "//depot/f#2"]) to run through a RequestHandler. The
    /// argument list is copied, so the caller may reuse its list.
    /// </summary>
    public class P4RunCmdRequest
    {
        public P4RunCmdRequest(string command, List<string> arguments)
        {
            Command = command;
            Arguments = new List<string>(arguments);
            RecordSet = new RecordSet(new Record[0]);
        }

        public string Command { get; private set; }
        public List<string> Arguments { get; private set; }
        public RequestStatus Status { get; internal set; }
        public RecordSet RecordSet { get; internal set; }
    }

    public class RecordSet
    {
        public RecordSet(Record[] records)
        {
            Records = records;
        }

        public Record[] Records { get; private set; }
    }

    public class Record
    {
        public Record(IDictionary<string, string> fields)
        {
            Fields = new RecordFields(fields);
        }

        public RecordFields Fields { get; private set; }
    }

    /// <summary>
    /// The tagged fields of one record; a field the record lacks reads as an empty string (a
    /// deleted revision has no fileSize).
    /// </summary>
    public class RecordFields : Dictionary<string, string>
    {
        public RecordFields(IDictionary<string, string> fields) : base(fields) { }

        public new string this[string key]
        {
            get { string value; return TryGetValue(key, out value) ? value : string.Empty; }
        }
    }
}
