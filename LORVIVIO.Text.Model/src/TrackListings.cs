/*
 * Reads a recording listing text file and turns its track-listing section into Track objects held
 * in one list. LoadRecordingFile skips blank lines and everything before the "T R A C K  L I S T I
 * N G" header. It stops reading at the "M A R K E R S  L I S T I N G" header. In between, it
 * splits the text into one chunk per "TRACK NAME:" line and parses each chunk with the Track
 * constructor. Each call appends to the list and never clears it, so loading two files yields the
 * tracks of both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// A recording record
    /// </summary>
    public class TrackListings
    {
        /// <summary>
        /// The tracks
        /// </summary>
        private List<Track> _tracks;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackListings"/> class.
        /// </summary>
        public TrackListings()
        {
            this._tracks = new List<Track>();
        }

        /// <summary>
        /// Gets the tracks.
        /// </summary>
        /// <value>The tracks.</value>
        public ReadOnlyCollection<Track> Tracks
        {
            get
            {
                return this._tracks.AsReadOnly();
            }
        }

        /// <summary>
        /// Loads the recording file.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        public void LoadRecordingFile(string fullPath)
        {
            List<string> trackData = new List<string>();            
            using (StreamReader sr = new StreamReader(fullPath))
            {
                StringBuilder currentTrack = null;
                // Once the track-listing header is seen this stays true, so every later non-empty
                // line joins a chunk.
                bool trackListings = false;
                string line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        if (string.Equals(line, "M A R K E R S  L I S T I N G"))
                        {
                            // Lines after the marker header are never read, but the chunk still
                            // being built is kept by the flush below.
                            break;
                        }
                        else if (string.Equals(line, "T R A C K  L I S T I N G"))
                        {
                            trackListings = true;
                        }                    
                        else if (trackListings)
                        {
                            // A new track name closes the previous chunk. The builder is cleared
                            // and reused, so lines between the header and the first track name
                            // stay at the head of the first chunk.
                            if (line.StartsWith("TRACK NAME:") && currentTrack != null)
                            {
                                trackData.Add(currentTrack.ToString());
                                currentTrack.Clear();
                            }

                            if (currentTrack == null)
                            {
                                currentTrack = new StringBuilder();
                            }

                            currentTrack.AppendLine(line);
                        }
                    }
                }

                // The builder is still null when no line followed the header, which gives zero
                // tracks.
                if (currentTrack != null)
                {
                    trackData.Add(currentTrack.ToString());
                }
            }

            // All chunks are parsed before the lock, so the lock on the list covers only the
            // appends.
            Track[] trackListing = new Track[trackData.Count];
            for (int i = 0; i < trackData.Count; i++)
            {
                trackListing[i] = new Track(trackData[i], fullPath);
            }

            lock (_tracks)
            {
                foreach (Track track in trackListing)
                {
                    _tracks.Add(track);
                }
            }
        }
    }

} // LORVIVIO.Text.Model namespace
