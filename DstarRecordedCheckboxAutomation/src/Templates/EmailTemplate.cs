using System.Linq;
using Solvitra.AssetManager.Interfaces;

namespace DstarRecordedCheckboxAutomation.Templates
{
    /// <summary>
    /// The report mail: the changelists, then the processed waves table and the warnings and errors
    /// table, each already rendered by its own template (empty when it has no rows).
    /// </summary>
    public class EmailTemplate : TemplateBase
    {
        public string ProcessedWaves { get; set; }

        public string WarningsAndErrors { get; set; }

        public string ProcessedChangelistNumber { get; set; }

        /// <summary>
        /// Null when nothing was submitted; SubmittedChangelistNumber is then "0".
        /// </summary>
        public IChangeList SubmittedChangelist { get; set; }

        public string SubmittedChangelistNumber { get; set; }

        public virtual string TransformText()
        {
            Write("<html>\r\n<body style=\"font-size:13px; font-family:Arial;\">\r\n<h1>Recorded dialogue update</h1>\r\n<p>Processed waves: ");
            Write(ProcessedChangelistNumber);
            Write("</p>\r\n");
            if (SubmittedChangelist != null)
            {
                Write("<p>Dialogue files submitted in changelist ");
                Write(SubmittedChangelistNumber);
                Write(":</p>\r\n<ul>\r\n");
                foreach (string depotPath in SubmittedChangelist.Assets.Select(a => a.DepotPath))
                {
                    Write("<li>");
                    Write(depotPath);
                    Write("</li>\r\n");
                }

                Write("</ul>\r\n");
            }
            else
            {
                Write("<p>No dialogue file needed updating, so nothing was submitted.</p>\r\n");
            }

            Write(ProcessedWaves);
            Write(WarningsAndErrors);
            Write("</body>\r\n</html>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
