namespace P2FDataAccess
{
    /// <summary>
    /// Error texts of the message helpers in Utility.
    /// </summary>
    internal static class Resources
    {
        internal const string FileDidNotContainAnyData = "The file did not contain any data.";
        internal const string UnableToConvertExtensionToFileType = "Unable to convert the extension to a file type: ";
        internal const string UnknownMessageStoreType = "Unknown message store type: ";
        internal const string UnknownMessageType = "Unknown message type: ";
    }
}
