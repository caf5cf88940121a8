// Stand-in for the BiPrnDrv printer-capture driver, a device that cannot be had here. A print job
// arrives as a folder moved into the spool folder: its TIF pages (in name order) and, when the job
// names its recipients, a .grp file with its recipient files beside it. Each job is handed on once,
// until StopCapture.
using System;
using System.IO;
using System.Linq;

namespace BiPrnDrvLib
{
    public class BiPrnDrv
    {
        private readonly FileSystemWatcher watcher;

        public BiPrnDrv(string spoolFolder)
        {
            Directory.CreateDirectory(spoolFolder);
            watcher = new FileSystemWatcher(spoolFolder) { NotifyFilter = NotifyFilters.DirectoryName };
            watcher.Created += (sender, e) => HandOn(e.FullPath);
            watcher.Renamed += (sender, e) => HandOn(e.FullPath);
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A job was printed: its TIF pages, and its .grp recipient file or null.
        /// </summary>
        public event Action<string[], string> JobCaptured;

        public void StopCapture()
        {
            watcher.EnableRaisingEvents = false;
        }

        private void HandOn(string jobFolder)
        {
            if (Directory.Exists(jobFolder))
            {
                string[] pages = Directory.GetFiles(jobFolder, "*.tif").OrderBy(page => page).ToArray();
                JobCaptured?.Invoke(pages, Directory.GetFiles(jobFolder, "*.grp").FirstOrDefault());
            }
        }
    }
}
