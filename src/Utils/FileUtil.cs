/*
 * Thin wrappers over System.IO. Reading a missing file returns null instead of throwing, and
 * writing deletes any existing file first. ClearFolder deletes only the files directly inside the
 * folder and leaves its subfolders alone.
 */
using System.IO;

namespace MelleVel.Utils
{
    public class FileUtil
    {
        public FileUtil()
        {

        }

        public static string ReadAllText(string fileName)
        {
            if (File.Exists(fileName))
            {
                return File.ReadAllText(fileName);
            }
            else
            {
                return null;
            }
        }

        public static void WriteAllText(string path, string contents)
        {
            if (File.Exists(path))
                File.Delete(path);

            File.WriteAllText(path, contents);
        }

        public static void ClearFolder(string Path)
        {
            string[] files = Directory.GetFiles(Path);

            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
    }
}
