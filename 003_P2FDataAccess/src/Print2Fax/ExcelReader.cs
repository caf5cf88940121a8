/*
 * Reads contact rows from an Excel workbook through OLE DB and checks them against a fixed
 * three-column layout. The path comes from the constructor or FileName. WorksheetNames opens the
 * workbook on first access to list sheet names from the schema, then caches the list, so a later
 * FileName change does not refresh it. GetRecords picks a provider by file extension, runs a
 * SELECT (optionally with TOP), and loads the rows into a DataTable. It then rejects tables
 * without the Fax Number, Name and Company columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace Print2Fax
{
    public class ExcelReader
    {
        #region Private Fields

        /// <summary>
        /// Stays empty until a constructor or the setter supplies a path, and ValidateFile rejects
        /// the empty value before any connection opens.
        /// </summary>
        private string fileName = string.Empty;
        /// <summary>
        /// Null until WorksheetNames is first read, then holds the cached list.
        /// </summary>
        private List<string> worksheetNames;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Leaves fileName empty, so FileName must be set before WorksheetNames or GetRecords,
        /// which otherwise throw InvalidOperationException.
        /// </summary>
        public ExcelReader()
        {
        }

        public ExcelReader(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            this.fileName = fileName;
        }

        #endregion Public Constructors

        #region Public Properties

        public string FileName
        {
            get
            {
                return fileName;
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FileName");
                }

                fileName = value;
            }
        }

        /// <summary>
        /// Loaded once and never reset, so the list reflects whichever file was set at first
        /// access.
        /// </summary>
        public List<string> WorksheetNames
        {
            get
            {
                if (worksheetNames == null)
                {
                    worksheetNames = GetExcelSheetNames();
                }

                return worksheetNames;
            }
        }

        #endregion Public Properties

        #region Public Methods

        public DataTable GetRecords(string worksheetName, bool isFirstRowHeader)
        {
            // Passing -1 means no TOP clause is added, so the whole sheet is read.
            return GetRecords(worksheetName, isFirstRowHeader, -1);
        }

        public DataTable GetRecords(string worksheetName, bool IsFirstRowHeader, int rows)
        {
            if (string.IsNullOrEmpty(worksheetName))
            {
                throw new ArgumentNullException("worksheetName");
            }

            DataTable dataTable = null;

            ValidateFile();

            // Sheet names cannot contain ']', so stripping it keeps the name inside its brackets.
            string sheetName = worksheetName.Replace("]", string.Empty);

            // With HDR=Yes the first row supplies the column names that Validate looks for; with
            // HDR=No the provider names the columns itself, so the required-column checks throw.
            string header = "No";
            string query = "SELECT * FROM [" + sheetName + "]";
            if (IsFirstRowHeader)
                header = "Yes";
            // IMEX=1 asks the provider to read mixed-type columns as text, so fax numbers stored
            // partly as numbers and partly as text come back together.
            String strConn =
       "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + fileName +
       ";Extended Properties=\"Excel 8.0;HDR=" + header + ";IMEX=1;\"";
            // An ".xlsx" extension, in any case, switches to the ACE 12.0 provider; every other
            // file goes through Jet 4.0 as an Excel 8.0 workbook.
            if (string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName +
                            ";Extended Properties=\"Excel 12.0;HDR=" + header + ";IMEX=1;\"";
            }


            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                // Only a positive count adds TOP; for example rows = 5 gives SELECT TOP 5 * FROM
                // [Contacts$], while 0 or -1 leaves the full query.
                if (rows > 0)
                {
                    query = "SELECT TOP " + rows.ToString() + " * FROM [" + sheetName + "]";
                }
                using (OleDbCommand oleDbCommand = new OleDbCommand(query, conn))
                {
                    oleDbCommand.CommandType = CommandType.Text;
                    dataTable = new DataTable();
                    // The connection opens only after the command is built, and
                    // CommandBehavior.CloseConnection closes it along with the reader once Load
                    // has consumed the rows.
                    conn.Open();
                    dataTable.Load(oleDbCommand.ExecuteReader(CommandBehavior.CloseConnection));
                }
            }

            // Runs after the using blocks have closed the connection, so a rejected layout throws
            // without leaving the workbook open.
            Validate(dataTable);

            return dataTable;
        }

        #endregion Public Methods

        #region Private Methods

        private List<string> GetExcelSheetNames()
        {
            List<string> worksheetNames = new List<string>();
            ValidateFile();

            // Only schema metadata is read here, so no HDR setting is needed.
            string strConn = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + fileName + ";Extended Properties=Excel 8.0;";
            if (string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase))
            {
                strConn = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileName +
                            ";Extended Properties=\"Excel 12.0;IMEX=1;\"";
            }
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                conn.Open();

                // The Tables schema has one row per sheet or named range, and TABLE_NAME gives the
                // name that GetRecords places inside brackets.
                using (DataTable dataTable = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null))
                {
                    if (dataTable == null)
                    {
                        return worksheetNames;
                    }

                    foreach (DataRow row in dataTable.Rows)
                    {
                        worksheetNames.Add(row["TABLE_NAME"].ToString());
                    }
                }
            }

            return worksheetNames;
        }

        /// <summary>
        /// A table with rows passes only with at most three columns that include all of Fax Number,
        /// Name and Company, which means exactly those three. A table with no rows is rejected as
        /// holding no contacts.
        /// </summary>
        private void Validate(DataTable dataTable)
        {
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                if (dataTable.Columns.Count > 3)
                {
                    throw new Exception("More columns than expected found. Please ensure you only have Fax Number,Name,Company in your Excel File");
                }
                if (!dataTable.Columns.Contains("Fax Number"))
                {
                    throw new Exception("Fax Number column required was not found");
                }
                if (!dataTable.Columns.Contains("Name"))
                {
                    throw new Exception("Name column required was not found");
                }
                if (!dataTable.Columns.Contains("Company"))
                {
                    throw new Exception("Company column required was not found");
                }
            }
            else if (dataTable.Rows.Count == 0)
            {
                throw new Exception("No contacts found in the current sheet");
            }
        }

        /// <summary>
        /// Called before every connection so a missing path surfaces as InvalidOperationException
        /// or FileNotFoundException rather than as an OLE DB error.
        /// </summary>
        private void ValidateFile()
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("FileName is not set");
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(string.Format("FileName {0} supplied does not exist", fileName));
            }
        }

        #endregion Private Methods
    }
}
