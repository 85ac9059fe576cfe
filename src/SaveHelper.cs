/*
 * File helpers rooted at Constants.DataDir, so callers pass relative names such as
 * "save/coins.nyasave". Every path goes through GetPath, which creates any missing parent folder.
 * Plain reads and writes use UTF-8. Encrypted saves pass through a temporary file and CryptoHelp
 * with a fixed password, and the temporary file is deleted in a finally block.
 */
using System;
using System.IO;
using System.Text;

namespace 猫娘
{
    public static class SaveHelper
    {
        /// <summary>
        /// This creates the folder as a side effect, even when the caller only reads or checks for
        /// existence.
        /// </summary>
        public static string GetPath(string filename)
        {
            string path = Path.Combine(Constants.DataDir, filename);
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return path;
        }

        public static bool FileExists(string filename) => File.Exists(GetPath(filename));

        public static void WriteAllText(string filename, string content)
        {
            // The false argument overwrites any existing file instead of appending to it.
            using (var sw = new StreamWriter(GetPath(filename), false, Encoding.UTF8))
            {
                sw.Write(content);
                sw.Flush();
            }
        }

        public static string ReadAllText(string filename)
        {
            string path = GetPath(filename);
            // A missing file gives null here and in ReadFirstLine, while ReadAllLines returns an
            // empty array instead.
            if (!File.Exists(path)) return null;
            using (var sr = new StreamReader(path, Encoding.UTF8))
                return sr.ReadToEnd();
        }

        public static string ReadFirstLine(string filename)
        {
            string path = GetPath(filename);
            if (!File.Exists(path)) return null;
            using (var sr = new StreamReader(path, Encoding.UTF8))
                return sr.ReadLine();
        }

        public static string[] ReadAllLines(string filename)
        {
            string path = GetPath(filename);
            if (!File.Exists(path)) return new string[0];
            using (var sr = new StreamReader(path, Encoding.UTF8))
                return sr.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void SaveEncrypted(string filename, string content)
        {
            // Plain text is staged in a temporary file because CryptoHelp works from file to file.
            string tempPath = Path.GetTempFileName();
            string outPath = GetPath(filename);
            Directory.CreateDirectory(Constants.DataDir);
            File.WriteAllText(tempPath, content, Encoding.UTF8);
            try { CryptoHelp.EncryptFile(tempPath, outPath, "nya~"); }
            finally { if (File.Exists(tempPath)) File.Delete(tempPath); }
        }

        // Returns null on wrong password or corrupted file
        public static string LoadEncrypted(string filename)
        {
            string path = GetPath(filename);
            if (!File.Exists(path)) return null;
            string tempPath = Path.GetTempFileName();
            try
            {
                CryptoHelp.DecryptFile(path, tempPath, "nya~");
                return File.ReadAllText(tempPath, Encoding.UTF8);
            }
            catch { return null; }
            finally { if (File.Exists(tempPath)) File.Delete(tempPath); }
        }

        public static void DeleteFile(string filename)
        {
            string path = GetPath(filename);
            if (File.Exists(path)) File.Delete(path);
        }

        public static void DeleteDataDir()
        {
            string dir = Constants.DataDir;
            // Deletion is recursive, so every save under the data folder is removed.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
