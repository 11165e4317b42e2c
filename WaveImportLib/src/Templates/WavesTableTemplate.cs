using System.Collections.Generic;
using System.Net;
using System.Text;

namespace WaveImportLib.Templates
{
    /// <summary>
    /// The HTML body of a wave-list e-mail: the subject as a heading, the description, then one
    /// table row per wave in alternating colours. A wave entry's lines (path, then error) are kept
    /// as line breaks.
    /// </summary>
    public class WavesTableTemplate
    {
        private readonly string description;
        private readonly string subject;
        private readonly List<string> waves;

        public WavesTableTemplate(string description, string subject, List<string> waves)
        {
            this.description = description;
            this.subject = subject;
            this.waves = waves;
        }

        public string TransformText()
        {
            var text = new StringBuilder("\r\n<div style=\"font-size:13px; font-family:Arial;\">\r\n\t<h2>" + Encode(subject) + "</h2><br>\r\n\t<p>" + Encode(description) + "</p>\r\n\t<br>\r\n\t<style type= \"text/css\">\r\n\t\ttr.d0 td { background-color: #CCF0FF; color: black; }\r\n\t\ttr.d1 td { background-color: #A0D8F0; color: black; }\r\n\t</style>\r\n\t<table>\r\n\t<tbody>\r\n\t\t<tr>\r\n\t\t<td><h4>Wave name</h4></td>\r\n\t\t</tr>\r\n");
            bool alternate = false;
            foreach (string wave in waves)
            {
                text.Append(alternate ? "\t\t<tr class=\"d0\">\r\n" : "\t\t<tr class=\"d1\">\r\n");
                text.Append("\t\t\t<td>" + Encode(wave) + "</td>\r\n\t\t</tr>\r\n");
                alternate = !alternate;
            }
            return text.Append("\t</tbody>\r\n\t</table>\r\n</div>\r\n").ToString();
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty).Replace("\r\n", "<br>").Replace("\n", "<br>");
        }
    }
}
