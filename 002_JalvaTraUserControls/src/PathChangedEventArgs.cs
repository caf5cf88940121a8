using System;

namespace JalvaTra.UserControls
{
    /// <summary>
    /// The path FolderBrowseUserControl.SelectedPath was set to.
    /// </summary>
    public class PathChangedEventArgs : EventArgs
    {
        public string value;
    }

    public delegate void PathChangedEventHandler(object sender, PathChangedEventArgs e);
}
