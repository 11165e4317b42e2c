using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A recording record
    /// </summary>
    public class Track
    {
        /// <summary>
        /// The name of the data
        /// </summary>
        private string _name;

        /// <summary>
        /// Comments from capture engineer
        /// </summary>
        private string _comments;

        /// <summary>
        /// User delayed samples
        /// </summary>
        private int _userDelaySamples;

        /// <summary>
        /// The plugins
        /// </summary>
        private string _plugins;

        /// <summary>
        /// The recorded data
        /// </summary>
        private List<LineRecordedData> _recordedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="Track"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="path">The full file name of the source file the data came from</param>
        public Track(string data, string path)
        {
            // The text is one track block: header lines keyed by prefix, then a "CHANNEL"
            // column-header line, then one row per clip.
            _recordedData = new List<LineRecordedData>();
            using (var sr = new StringReader(data))
            {
                bool readRecordedData = false;
                String line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.StartsWith("TRACK NAME:"))
                    {
                        // Only the prefix is stripped. A header field that appears again
                        // overwrites the earlier value.
                        this._name = line.Replace("TRACK NAME:", "").Trim();
                    }
                    else if (line.StartsWith("COMMENTS:"))
                    {
                        this._comments = line.Replace("COMMENTS:", "").Trim();
                    }
                    else if (line.StartsWith("USER DELAY:"))
                    {
                        // The "Samples" unit is removed before parsing. For example, "USER DELAY:
                        // 12 Samples" gives 12, and anything unparsable gives 0.
                        int.TryParse(line.Replace("USER DELAY:", "").Replace("Samples", "").Trim(), out this._userDelaySamples);
                    }
                    else if (line.StartsWith("PLUG-INS:"))
                    {
                        this._plugins = line.Replace("PLUG-INS:", "").Trim();
                    }
                    else if (line.StartsWith("CHANNEL"))
                    {
                        // Every line after the column header is treated as a clip row.
                        readRecordedData = true;
                    }
                    else if (readRecordedData)
                    {
                        LineRecordedData newData = new LineRecordedData(line, path);
                        // Rows with fewer than three columns have no clip name and are dropped.
                        if (newData.ClipName != null)
                        {
                            this._recordedData.Add(newData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the data
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>The comments.</value>
        public string Comments
        {
            get
            {
                return this._comments;
            }

            set
            {
                this._comments = value;
            }
        }

        /// <summary>
        /// Gets or sets the user delay samples.
        /// </summary>
        /// <value>The user delay samples.</value>
        public int UserDelaySamples
        {
            get
            {
                return this._userDelaySamples;
            }

            set
            {
                this._userDelaySamples = value;
            }
        }

        /// <summary>
        /// Gets or sets the plugin.
        /// </summary>
        /// <value>The plugins.</value>
        public string Plugin
        {
            get
            {
                return this._plugins;
            }

            set
            {
                this._plugins = value;
            }
        }

        /// <summary>
        /// Gets the recorded data.
        /// </summary>
        /// <value>The recorded data.</value>
        public ReadOnlyCollection<LineRecordedData> RecordedData
        {
            get
            {
                // This is a read-only view over the live list, not a copy.
                return this._recordedData.AsReadOnly();
            }
        }
    }

} // LORVIVIO.Text.Model namespace
