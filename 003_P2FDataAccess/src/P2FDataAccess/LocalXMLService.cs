using System.Data;
using System.IO;
using P2FModels;

namespace P2FDataAccess
{
    /// <summary>
    /// Reads and writes the saved account files as UserAccountDataSet tables.
    /// </summary>
    public static class LocalXMLService
    {
        /// <summary>
        /// A new account table with one empty row to fill in.
        /// </summary>
        public static UserAccountDataSet.UserAccountDataTable CreateNewAccountData()
        {
            var table = new UserAccountDataSet().UserAccount;
            table.Rows.Add(table.NewUserAccountRow());
            return table;
        }

        public static UserAccountDataSet.DefaultCoverPageDataTable CreateNewCoverPageDataTable()
        {
            var table = new UserAccountDataSet().DefaultCoverPage;
            table.Rows.Add(table.NewDefaultCoverPageRow());
            return table;
        }

        /// <summary>
        /// Returns null when the file does not exist.
        /// </summary>
        public static UserAccountDataSet.UserAccountDataTable ReadUserAccountDataSet(string path)
        {
            return Read(path)?.UserAccount;
        }

        public static UserAccountDataSet.DefaultCoverPageDataTable ReadDefaultCoverPageDataTable(string path)
        {
            return Read(path)?.DefaultCoverPage;
        }

        /// <summary>
        /// Writes the whole data set the table belongs to, creating the folder when needed.
        /// </summary>
        public static void WriteUserAccountDataSet(DataTable table, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            table.DataSet.WriteXml(path, XmlWriteMode.WriteSchema);
        }

        private static UserAccountDataSet Read(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            var dataSet = new UserAccountDataSet();
            dataSet.ReadXml(path, XmlReadMode.ReadSchema);
            return dataSet;
        }
    }
}
