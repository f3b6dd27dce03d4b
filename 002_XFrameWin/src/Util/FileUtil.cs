using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace XFrame.Util
{
    public static class FileUtil
    {
        public static string CombinePath(string folder, string file)
        {
            return Path.Combine(folder, file.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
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
        public static Process Execute(string file, string args)
        {
            return Process.Start(file, args);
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
