using System;
using System.IO;

namespace QuadaDor
{
    /// <summary>
    /// Appends log entries, one line each, to a file. The path may name a folder (ending in a
    /// separator), in which case the file is Log.txt in it.
    /// </summary>
    public class LogManager
    {
        private readonly string m_FilePath;

        public LogManager(string path)
        {
            if (path.EndsWith("\\") || path.EndsWith("/"))
            {
                m_FilePath = Path.Combine(path, "Log.txt");
            }
            else
            {
                m_FilePath = path;
            }
        }

        public void WriteLog(Log entry)
        {
            string folder = Path.GetDirectoryName(m_FilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.AppendAllText(m_FilePath, entry + Environment.NewLine);
        }
    }
}
