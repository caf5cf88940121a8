// Stand-in for the BiPrnDrv printer-capture driver, a device that cannot be had here: it hands on
// each TIF page dropped in its spool folder, until StopCapture.
using System;
using System.IO;

namespace BiPrnDrvLib
{
    public class BiPrnDrv
    {
        private readonly FileSystemWatcher watcher;

        public BiPrnDrv(string spoolFolder)
        {
            watcher = new FileSystemWatcher(spoolFolder, "*.tif");
            watcher.Created += (sender, e) => PageCaptured?.Invoke(e.FullPath);
            watcher.EnableRaisingEvents = true;
        }

        public event Action<string> PageCaptured;

        public void StopCapture()
        {
            watcher.EnableRaisingEvents = false;
        }
    }
}
