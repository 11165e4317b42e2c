using System.Collections.Generic;

namespace DstarRecordedCheckboxAutomation.Templates
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.TextTemplating", "14.0.0.0")]
    public class ProcessedWavesTable : ProcessedWavesTableBase
    {
        public List<string> ProcessedWavFiles { get; set; }

        public virtual string TransformText()
        {
            Write("\r\n<div style=\"font-size:13px; font-family:Arial;\">\r\n <h2>Processed Waves</h2><br>\r\n\t<p>Below is a list of waves that have been successfully processed.</p>\r\n\t<p>This list might contain files which were previously processed.</p>\r\n\t<br>\r\n\t<style type= \"text/css\">\r\n\t\ttr.d0 td { background-color: #CCF0FF; color: black; }\r\n\t\ttr.d1 td { background-color: #A0D8F0; color: black; }\r\n\t</style>\r\n\t<table>\r\n\t<tbody>\r\n\t\t<tr>\r\n\t\t<td><h4>Wave name</h4></td>\r\n\t\t</tr>\r\n\t\t");
            bool alternate = false;
            Write("\t\t");
            foreach (string wave in ProcessedWavFiles)
            {
                Write("\t\t\t<tr ");
                Write(alternate ? "\t\t\t class=\"d0\"> \r\n\t\t\t" : "\t\t\t class=\"d1\"> \r\n\t\t\t");
                Write("\t\t\t<td> ");
                Write(ToStringHelper.ToStringWithCulture(wave));
                Write("</td>\r\n\t\t   </tr>\r\n\t\t\t");
                alternate = !alternate;
                Write("\t\t");
            }
            Write(" </tbody>\r\n</table>\r\n</div>\r\n");
            return GenerationEnvironment.ToString();
        }
    }
}
