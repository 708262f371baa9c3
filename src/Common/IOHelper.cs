using System.IO;
using System.Linq;

namespace Fenriro.Infrastructure.Common.Helper
{
    public static class IOHelper
    {
        /// <summary>The temp folder, ending with a separator.</summary>
        public static string TempDirectory()
        {
            return Path.GetTempPath();
        }

        /// <summary>The file name without its extension.</summary>
        public static string GetFileName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>Drops the characters that a file name may not hold.</summary>
        public static string ClearInvalidFileName(string name)
        {
            return new string(name.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
        }

        public static void CreateFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        /// <summary>Quiet when the file is absent.</summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public static string GetFileExtension(this string path)
        {
            return Path.GetExtension(path);
        }

        /// <summary>Creates the folder and returns its path.</summary>
        public static string CreateDirectory(this string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
