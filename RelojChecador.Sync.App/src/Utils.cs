using System.IO;

namespace RelojChecador.TrayApp
{
    /// <summary>
    /// Small file helpers for CNX.txt, relative to the working folder.
    /// </summary>
    public static class Utils
    {
        public static bool CheckFileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        public static string ReadFile(string fileName)
        {
            return File.ReadAllText(fileName).Trim();
        }

        public static void WriteToFile(string fileName, string text)
        {
            File.WriteAllText(fileName, text);
        }
    }
}
