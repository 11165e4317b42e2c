using System;
using System.Collections.Generic;

namespace rage
{
	public enum audBuildElementType
	{
		Metadata,
		Waves,
	}

	/// <summary>
	/// Paths and pack lists for archive generation; every argument is required.
	/// </summary>
	public class audRpfGeneratorSettings
	{
		public audRpfGeneratorSettings(string p4IntegrateExe, string p4IntegrateWorkingPath, string rpfRootPath, List<string> devIngnorePackList, Dictionary<string, List<string>> releaseIgnorePackList, List<string> ignoreExceptionPackList)
		{ 
			if (String.IsNullOrEmpty(p4IntegrateExe))
			{
				throw new ArgumentNullException("p4IntegrateExe");
			}
			if (String.IsNullOrEmpty(p4IntegrateWorkingPath))
			{
				throw new ArgumentNullException("p4IntegrateWorkingPath");
			}
			if (String.IsNullOrEmpty(rpfRootPath))
			{
				throw new ArgumentNullException("rpfRootPath");
			}
			// Null lists are rejected, but empty lists are allowed and mean no packs are ignored
			// or excepted.
			if (devIngnorePackList == null)
			{
				throw new ArgumentException("devIngnorePackList");
			}
			if (releaseIgnorePackList == null)
			{
				throw new ArgumentException("releaseIgnorePackList");
			}
			if (ignoreExceptionPackList == null)
			{
				throw new ArgumentException("ignoreExceptionPackList");
			}
			// The lists are stored by reference, so later changes by the caller show through these
			// properties.
			this.P4IntegrateExe = p4IntegrateExe;
			this.P4IntegrateWorkingPath = p4IntegrateWorkingPath;
			this.RpfRootPath = rpfRootPath;
			this.DevIgnorePackList = devIngnorePackList;
			this.ReleaseIgnorePackList = releaseIgnorePackList;
			this.IgnoreExceptionPackList = ignoreExceptionPackList;
		}

		/// <summary>
		/// Location of the P4Integrate tool executable.
		/// </summary>
		public String P4IntegrateExe { get; set; }

		/// <summary>
		/// Local working directory for P4Integrate tool.
		/// </summary>
		public String P4IntegrateWorkingPath { get; private set; }

		/// <summary>
		/// Local RPF root location.
		/// </summary>
		public String RpfRootPath { get; private set; }

		/// <summary>
		/// List of RPF packs to ignore when building for dev.
		/// </summary>
		public List<String> DevIgnorePackList { get; private set; }

		/// <summary>
		/// List of RPF packs, per platform, to ignore when building for a release branch.
		/// </summary>
		public Dictionary<String, List<String>> ReleaseIgnorePackList { get; private set; }

		/// <summary>
		/// List of RPF packs to always generate in release builds even if in the ignore list.
		/// </summary>
		public List<String> IgnoreExceptionPackList { get; private set; }
	}
}
