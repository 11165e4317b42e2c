using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A recording record
    /// </summary>
    public class LineRecordedData : IComparable
    {
        /// <summary>
        /// The channel that the data is for
        /// </summary>
        private int _channel;

        /// <summary>
        /// The event ID data is for
        /// </summary>
        private int _event;

        /// <summary>
        /// The name of the data
        /// </summary>
        private string _clipName;

        /// <summary>
        /// The time the clip was started
        /// </summary>
        private string _startTime;

        /// <summary>
        /// The time the clip ended
        /// </summary>
        private string _endTime;

        /// <summary>
        /// The duration of the data
        /// </summary>
        private string _duration;

        /// <summary>
        /// The state the clip is in end
        /// </summary>
        private string _state;

        /// <summary>
        /// The full file name of the source file the data came from
        /// </summary>
        private string _path;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineRecordedData"/> class.
        /// </summary>
        public LineRecordedData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineRecordedData"/> class.
        /// </summary>
        /// <param name="dataLine">The tsv line</param>
        /// <param name="path">The full file name of the source file the data came from</param>
        public LineRecordedData(string dataLine, string path)
        {
            _path = path;
            // Columns are split on any run of spaces or tabs. A clip name that contains a space
            // therefore shifts every later column.
            string[] sectorData = dataLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (sectorData.Length > 0)
            {
                // If the channel or event cannot be parsed, it stays 0. Missing trailing columns
                // leave the string fields null.
                int.TryParse(sectorData[0].Trim(), out _channel);
            }

            if (sectorData.Length > 1)
            {
                int.TryParse(sectorData[1].Trim(), out _event);
            }

            if (sectorData.Length > 2)
            {
                _clipName = sectorData[2].Trim();
            }

            if (sectorData.Length > 3)
            {
                _startTime = sectorData[3].Trim();
            }

            if (sectorData.Length > 4)
            {
                _endTime = sectorData[4].Trim();
            }

            if (sectorData.Length > 5)
            {
                _duration = sectorData[5].Trim();
            }

            if (sectorData.Length > 6)
            {
                _state = sectorData[6].Trim();
            }

            // These stay null when the time text is missing or in neither of the supported
            // formats.
            StartTimeMilliseconds = GetMilliseconds(_startTime);
            EndTimeMilliseconds = GetMilliseconds(_endTime);
        }

        /// <summary>
        /// Gets or sets the channel that the data is for
        /// </summary>
        public int Channel
        {
            get
            {
                return this._channel;
            }

            set
            {
                this._channel = value;
            }
        }

        /// <summary>
        /// Gets or sets the event ID data is for
        /// </summary>
        public int Event
        {
            get
            {
                return this._event;
            }

            set
            {
                this._event = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the data
        /// </summary>
        public string ClipName
        {
            get
            {
                return this._clipName;
            }

            set
            {
                this._clipName = value;
            }
        }

        /// <summary>
        /// Gets the full file name of the source file the data came from
        /// </summary>
        public string Path
        {
            get
            {
                return this._path;
            }
        }

        /// <summary>
        /// Gets the time the clip was started
        /// </summary>
        public string StartTime
        {
            get
            {
                return this._startTime;
            }
        }

        /// <summary>
        /// Gets the start time in milliseconds if the start time could be parsed as such
        /// </summary>
        public uint? StartTimeMilliseconds
        {
            get;
        }

        /// <summary>
        /// Gets the time the clip ended
        /// </summary>
        public string EndTime
        {
            get
            {
                return this._endTime;
            }
        }

        /// <summary>
        /// Gets the end time in milliseconds if the end time could be parsed as such
        /// </summary>
        public uint? EndTimeMilliseconds
        {
            get;
        }

        /// <summary>
        /// Gets or sets the duration of the data
        /// </summary>
        public string Duration
        {
            get
            {
                return this._duration;
            }

            set
            {
                this._duration = value;
            }
        }

        /// <summary>
        /// Gets or sets the state the clip is in end
        /// </summary>
        public string State
        {
            get
            {
                return this._state;
            }

            set
            {
                this._state = value;
            }
        }

        /// <summary>
        /// Compares the current object with another object of the same type.
        /// </summary>
        /// <param name="obj">An object to compare with this object</param>
        /// <returns>A value that indicates the relative order of the objects being
        /// compared. The return value has the following meaning: Value Meaning Less than
        /// zero This object is less than the <paramref name="obj"/> parameter.Zero This
        /// object is equal to <paramref name="obj"/>. Greater than zero This object is
        /// greater than <paramref name="obj"/>.
        /// </returns>
        public int CompareTo(object obj)
        {
            // Any object that is not LineRecordedData sorts before this one.
            LineRecordedData other = obj as LineRecordedData;
            if (other == null)
            {
                return 1;
            }

            // Records are ordered by clip name, a missing one first, then start time, then end
            // time. A time is only compared when both sides parsed.
            int result = string.Compare(this.ClipName, other.ClipName);
            if (result != 0)
            {
                return result;
            }

            if (this.StartTimeMilliseconds != null && other.StartTimeMilliseconds != null)
            {
                result = ((uint)this.StartTimeMilliseconds).CompareTo((uint)other.StartTimeMilliseconds);
            }

            if (result != 0)
            {
                return result;
            }

            if (this.EndTimeMilliseconds != null && other.EndTimeMilliseconds != null)
            {
                return ((uint)this.EndTimeMilliseconds).CompareTo((uint)other.EndTimeMilliseconds);
            }

            return result;
        }

        /// <summary>
        /// Gets the length of the time in milliseconds based off the string
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <returns>The length of the string in milliseconds if the string was valid; otherwise null</returns>
        private static uint? GetMilliseconds(string s)
        {
            if (s == null)
            {
                return null;
            }

            // Format minutes:seconds.fraction, for example "1:02.500".
            if (Regex.IsMatch(s, @"^[0-9]+:[0-9]{2}\.[0-9]{1,3}$"))
            {
                return GetMillisecondsFromValidMinuteString(s);
            }

            // Format hours:minutes:seconds.fraction, for example "1:00:02.500".
            if (Regex.IsMatch(s, @"^[0-9]+:[0-9]{2}:[0-9]{2}\.[0-9]{1,3}$"))
            {
                return GetMillisecondsFromValidHourString(s);
            }

            return null;
        }

        /// <summary>
        /// Gets the length of the time in milliseconds based off the string
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <returns>The length of the string in milliseconds</returns>
        private static uint GetMillisecondsFromValidMinuteString(string s)
        {
            int firstColon = s.IndexOf(':');
            // The fraction is padded to three digits and joined to the seconds by removing the
            // dot. For example, "1:02.5" gives 1*60000 + 2500 = 62500.
            return (uint.Parse(s.Substring(0, firstColon)) * 60000) + (uint.Parse(s.Substring(firstColon + 1).PadRight(6, '0').Replace(".", "")));
        }

        /// <summary>
        /// Gets the length of the time in milliseconds based off the string
        /// </summary>
        /// <param name="s">The string to parse</param>
        /// <returns>The length of the string in milliseconds</returns>
        private static uint GetMillisecondsFromValidHourString(string s)
        {
            int firstColon = s.IndexOf(':');
            // The hours are added on top of the minute part. For example, "1:00:02.500" gives
            // 3600000 + 2500 = 3602500.
            return (uint.Parse(s.Substring(0, firstColon)) * 3600000) + GetMillisecondsFromValidMinuteString(s.Substring(firstColon + 1));
        }
    }

} // LORVIVIO.Text.Model namespace
