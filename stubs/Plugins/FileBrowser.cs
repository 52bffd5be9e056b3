// Stand-in for the outside library Crosstales File Browser (an OS file dialog, not rebuilt): the dialog is a question on
// the console, answered with a file's path.
using System;
using System.Linq;

namespace Crosstales.FB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string name, params string[] extensions)
        {
            Name = name;
            Extensions = extensions;
        }
    }

    public class FileBrowser
    {
        static FileBrowser instance;

        public static FileBrowser Instance
        {
            get
            {
                if (instance == null)
                    instance = new FileBrowser();
                return instance;
            }
        }

        /// <summary>(selected, the chosen file's path, every chosen path). selected is false when the dialog was cancelled.</summary>
        public event Action<bool, string, string[]> OnOpenFilesComplete;

        /// <summary>
        /// Prints the title and the extensions on one line, reads a path from the console and raises
        /// OnOpenFilesComplete before returning; an empty answer (or none) cancels.
        /// </summary>
        public void OpenSingleFileAsync(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            Console.WriteLine(title + " (" + string.Join(", ", extensions.SelectMany(e => e.Extensions)) + "): path of the file, or empty to cancel?");
            string path = (Console.ReadLine() ?? "").Trim();
            bool selected = path != "";
            if (OnOpenFilesComplete != null)
                OnOpenFilesComplete(selected, path, selected ? new[] { path } : new string[0]);
        }
    }
}
