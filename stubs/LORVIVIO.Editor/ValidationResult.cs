// Stand-in for LORVIVIO.Editor.ValidationResult (maker's editor framework, not available).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// The errors a model's Validate found, each as the property name and the message.
    /// </summary>
    public class ValidationResult
    {
        private readonly List<KeyValuePair<string, string>> _errors = new List<KeyValuePair<string, string>>();

        public ReadOnlyCollection<KeyValuePair<string, string>> Errors
        {
            get { return _errors.AsReadOnly(); }
        }

        public void AddError(string propertyName, string message)
        {
            _errors.Add(new KeyValuePair<string, string>(propertyName, message));
        }
    }
}
