using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace XFrame.Util
{
    public static class FileUtil
    {
        /// <summary>
        /// Joins folder and file. As on Windows, a part of file that differs only in case from an entry
        /// on disk takes that entry's spelling, so "config" finds the Config folder.
        /// </summary>
        public static string CombinePath(string folder, string file)
        {
            string path = folder;
            foreach (string part in file.Split('\\', '/'))
            {
                string next = Path.Combine(path, part);
                if (part.Length > 0 && Directory.Exists(path) && !File.Exists(next) && !Directory.Exists(next))
                {
                    foreach (string entry in Directory.GetFileSystemEntries(path))
                    {
                        if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                        {
                            next = entry;
                            break;
                        }
                    }
                }
                path = next;
            }
            return path;
        }

        /// <summary>
        /// The file's text, or "" when it does not exist.
        /// </summary>
        public static string ReadFile(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : "";
        }

        public static bool ExistsFile(string path)
        {
            return File.Exists(path);
        }
    }

    public static class EnvironmentUtil
    {
        /// <summary>
        /// The program's folder.
        /// </summary>
        public static string FolderPath4App
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }

    public static class AppUtil
    {
        /// <summary>
        /// Starts file with args. As on Windows, a file in the program's folder is found first.
        /// </summary>
        public static Process Execute(string file, string args)
        {
            string local = FileUtil.CombinePath(EnvironmentUtil.FolderPath4App, file);
            return Process.Start(FileUtil.ExistsFile(local) ? local : file, args);
        }
    }

    public static class ResourceUtil
    {
        /// <summary>
        /// The text of an embedded resource, or "" when the assembly has none of that name.
        /// </summary>
        public static string ReadFile(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return "";
                }
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
