using System;
using System.Globalization;
using System.Text;

namespace DstarRecordedCheckboxAutomation.Templates
{
    /// <summary>
    /// The base that a runtime text template's generated class writes its output through.
    /// </summary>
    public class TemplateBase
    {
        /// <summary>
        /// The text written so far.
        /// </summary>
        protected StringBuilder GenerationEnvironment { get; } = new StringBuilder();

        public ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        public void Write(string textToAppend)
        {
            GenerationEnvironment.Append(textToAppend);
        }

        /// <summary>
        /// Turns the values of template expressions into text with the invariant culture.
        /// </summary>
        public class ToStringInstanceHelper
        {
            public string ToStringWithCulture(object objectToConvert)
            {
                return Convert.ToString(objectToConvert, CultureInfo.InvariantCulture);
            }
        }
    }

    public class ProcessedWavesTableBase : TemplateBase
    {
    }

    public class WarningsAndErrorsBase : TemplateBase
    {
    }
}
