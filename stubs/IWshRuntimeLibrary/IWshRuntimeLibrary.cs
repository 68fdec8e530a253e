// Stand-in for the Windows Script Host COM interop (IWshRuntimeLibrary), which the .NET SDK does
// not generate and these machines cannot host. It holds only what MainWindow.CreateShortCut uses,
// and Save() writes the shortcut's fields as plain text rather than a Windows .lnk file.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string strPathLink)
        {
            return new WshShortcut(strPathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string m_strPathLink;

        public WshShortcut(string strPathLink)
        {
            m_strPathLink = strPathLink;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(m_strPathLink, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "WorkingDirectory=" + WorkingDirectory,
                "Description=" + Description,
                "IconLocation=" + IconLocation,
            });
        }
    }
}
