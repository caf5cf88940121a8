namespace Print2Fax.Helpers
{
    public static class Print2FaxHelper
    {
        /// <summary>
        /// The job number as the sending window shows it; empty when the server gave none.
        /// </summary>
        public static string ConvertJobNumber(string jobNumber)
        {
            return string.IsNullOrEmpty(jobNumber) ? string.Empty : jobNumber.Trim();
        }
    }
}
