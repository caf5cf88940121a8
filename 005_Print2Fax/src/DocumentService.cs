namespace Print2Fax
{
    using System.IO;
    using P2FDataAccess;

    /// <summary>
    /// The captured pages of the fax being prepared.
    /// </summary>
    public static class DocumentService
    {
        /// <summary>
        /// Deletes the TIF pages of the documents held and empties the list.
        /// </summary>
        public static void DeleteOldTIF()
        {
            foreach (var document in GlobalData.Documents)
            {
                if (File.Exists(document.TIFPath))
                {
                    File.Delete(document.TIFPath);
                }
            }

            GlobalData.Documents.Clear();
        }
    }
}
