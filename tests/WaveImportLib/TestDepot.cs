using System;
using System.Collections.Generic;
using System.IO;
using P4Stub;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.P4API;

namespace Tests.WaveImportLib
{
    /// <summary>
    /// A depot of the Perforce stand-in in a temp folder, with workspace "ws" (//depot/... mapped
    /// to Workspace) and user bob (bob@x.com).
    /// </summary>
    public sealed class TestDepot : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "WaveImportDepot" + Guid.NewGuid().ToString("N"));
        public readonly string Workspace;
        public readonly P4AssetManager AssetManager;
        public readonly Engine Engine;

        public TestDepot()
        {
            Workspace = Path.Combine(Folder, "ws");
            Directory.CreateDirectory(Path.Combine(Folder, "depot"));
            Engine = new Engine(new P4Settings { Port = Path.Combine(Folder, "depot"), Client = "ws", User = "bob", Cwd = Workspace });
            Engine.Run("client", new[] { "-i" }, "Client: ws\nRoot: " + Workspace + "\nView:\n\t//depot/... //ws/...\n");
            Engine.Run("user", new[] { "-i" }, "User: bob\nEmail: bob@x.com\n");
            AssetManager = new P4AssetManager(null, Path.Combine(Folder, "depot"), "ws", "bob", "", "//depot", true);
        }

        public string Local(string depotPath)
        {
            return AssetManager.GetLocalPath(depotPath);
        }

        /// <summary>
        /// Writes the files (depot path, content) into the workspace and submits them; returns the
        /// changelist number.
        /// </summary>
        public string Submit(IDictionary<string, byte[]> files)
        {
            var changeList = Open(files);
            string number;
            changeList.Submit(out number);
            return number;
        }

        /// <summary>
        /// Writes the files into the workspace and opens them for add in a new pending changelist.
        /// </summary>
        public IChangeList Open(IDictionary<string, byte[]> files)
        {
            var changeList = AssetManager.CreateChangeList("files");
            foreach (var file in files)
            {
                var local = Local(file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(local));
                File.WriteAllBytes(local, file.Value);
                changeList.MarkAssetForAdd(local);
            }
            return changeList;
        }

        /// <summary>
        /// The header of a PCM wave file with the given channel count and bit depth.
        /// </summary>
        public static byte[] Wave(ushort channels, ushort bits)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write("RIFF".ToCharArray());
            writer.Write(36u);
            writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16u);
            writer.Write((ushort)1);
            writer.Write(channels);
            writer.Write(48000u);
            writer.Write(48000u * channels * bits / 8);
            writer.Write((ushort)(channels * bits / 8));
            writer.Write(bits);
            writer.Write("data".ToCharArray());
            writer.Write(0u);
            return stream.ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
