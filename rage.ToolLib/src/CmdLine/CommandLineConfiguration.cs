using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace rage.ToolLib.CmdLine
{
    /// <summary>
    /// Base for a program's command-line options: every public string property of the subclass is
    /// an option, given as "-Name value" (name matched ignoring case). Options not given stay null;
    /// the property's Description is its line in the usage text.
    /// </summary>
    public class CommandLineConfiguration
    {
        public CommandLineConfiguration(string[] args)
        {
            for (var i = 0; i < args.Length; i += 2)
            {
                var arg = args[i];
                if (!arg.StartsWith("-") || arg.Length == 1)
                {
                    throw new ParameterException("Unexpected argument: " + arg, GetUsage());
                }
                var property = GetOptions().FirstOrDefault(p => p.Name.Equals(arg.Substring(1), StringComparison.OrdinalIgnoreCase));
                if (property == null)
                {
                    throw new ParameterException("Unknown option: " + arg, GetUsage());
                }
                if (i + 1 >= args.Length)
                {
                    throw new ParameterException("Missing value for option: " + arg, GetUsage());
                }
                property.SetValue(this, args[i + 1], null);
            }
        }

        private PropertyInfo[] GetOptions()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.CanWrite).ToArray();
        }

        /// <summary>
        /// One line per option: its name, a value placeholder and its description.
        /// </summary>
        private string GetUsage()
        {
            var usage = new StringBuilder("Options:");
            foreach (var property in GetOptions())
            {
                var description = property.GetCustomAttributes(typeof(DescriptionAttribute), true)
                    .Cast<DescriptionAttribute>().Select(d => d.Description).FirstOrDefault();
                usage.AppendLine().AppendFormat("  -{0} <value>\t{1}", property.Name, description);
            }
            return usage.ToString();
        }

        /// <summary>
        /// Thrown for an unknown option, an option without value or a stray argument; Usage lists
        /// every option.
        /// </summary>
        public class ParameterException : Exception
        {
            public ParameterException(string message, string usage)
                : base(message)
            {
                Usage = usage;
            }

            public string Usage { get; private set; }
        }
    }
}
