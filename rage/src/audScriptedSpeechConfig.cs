/*
 * Holds scripted speech paths given at construction, rejecting a null or empty path, dialogue
 * files file or dialogue file. The values cannot be changed from outside afterwards.
 */
using System;
using System.IO;

namespace rage
{
	public class audScriptedSpeechConfig
	{
		public audScriptedSpeechConfig(string path, string dialogueFilesFile, string dialogueFile, string customAnimDir)
		{
			if (string.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}

			if (string.IsNullOrEmpty(dialogueFilesFile))
			{
				throw new ArgumentNullException("dialogueFilesFile");
			}

			if (string.IsNullOrEmpty(dialogueFile))
			{
				throw new ArgumentNullException("dialogueFile");
			}

			this.Path = path;
			this.DialogueFile = dialogueFile;
			this.DialogueFilesFile = dialogueFilesFile;
			// The custom animation directory is not checked, so it may be null or empty.
			this.CustomAnimationDir = customAnimDir;
		}

		public string Path { get; private set; }
		public string DialogueFilesFile { get; private set; }
		public string DialogueFile { get; private set; }
		public string CustomAnimationDir { get; private set; }
	}
}
