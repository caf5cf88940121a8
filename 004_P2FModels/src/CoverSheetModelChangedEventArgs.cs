/*
 * Event data and delegate that hand the updated CoverSheetData to subscribers.
 */
using System;
using P2FModels.Implementation;

namespace P2FModels
{
    public class CoverSheetModelChangedEventArgs : EventArgs
    {
        public CoverSheetData CoverSheetData { get; set; }
    }
    public delegate void CoverSheetModelChangedEventHandler(object sender, CoverSheetModelChangedEventArgs e);
}
