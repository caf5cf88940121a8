using System;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace P2FDataAccess
{
    /// <summary>
    /// Reads Fax Address Book from a CSV file and returns it as a dataTable
    /// </summary>
    public class AddressBookCSVReader 
    {
        /// <summary>
        /// Filename to operate on
        /// </summary>
        private string fileName = string.Empty;
        
        /// <summary>
        /// Returns a new instance of <see cref="AddressBookCSVReader"/> class
        /// </summary>
        public AddressBookCSVReader()
            : base()
        {
        }
        /// <summary>
        /// Returns a new instance of <see cref="AddressBookCSVReader"/> class
        /// </summary>
        /// <param name="fileName">Full path and File Name</param>
        public AddressBookCSVReader(string fileName)
            : this()
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            this.fileName = fileName;
        }
        /// <summary>
        /// FileName to Read from
        /// </summary>
        public string FileName
        {
            get { return this.fileName; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FileName");
                }

                this.fileName = value;
            }
        }
        /// <summary>
        /// Using the fileName set into <see cref="FileName"/> reads the file into a new <see cref="DataTable"/>
        /// </summary>
        /// <returns>New <see cref="DataTable"/> containing rows read from CSV file</returns>
        public DataTable GetRecords()
        {
            return GetRecords(-1);
        }
        /// <summary>
        /// Using the fileName set into <see cref="FileName"/> reads the requested number of rows from the file into a <see cref="DataTable"/> 
        /// up to the maximum number of rows in the file. Setting rows to zero or less than zero will read entire file.
        /// </summary>
        /// <returns>New <see cref="DataTable"/> containing rows read from CSV file</returns>
        public DataTable GetRecords(int rows)
        {
            DataTable dataTable = null;

            ValidateFile();

            OleDbConnectionStringBuilder csvConnectionString = new OleDbConnectionStringBuilder();
            // The Jet text driver treats the folder as the database and each file in it as a
            // table, so the data source is the directory, not the file.
            csvConnectionString.Provider = "Microsoft.Jet.OLEDB.4.0";
            csvConnectionString.DataSource = Path.GetDirectoryName(fileName);
            // HDR=YES makes the first CSV line the column names, which is what Validate later
            // checks for "Fax Number", "Name" and "Company".
            csvConnectionString.Add("Extended Properties", "Text;HDR=YES;FMT=Delimited;");

            string fileNameNoPath = Path.GetFileName(fileName);
            // The file name is placed inside square brackets as the table name, so a bracket in it
            // would end the identifier early; such names are rejected.
            if (fileNameNoPath.IndexOfAny(new char[] { '[', ']' }) >= 0)
            {
                throw new InvalidOperationException(
                    String.Format("FileName {0} contains characters that are not supported", fileNameNoPath));
            }

            string selectClause = "select * from [" + fileNameNoPath + "]";
            // Zero or a negative count reads the whole file; for example 5 produces "select top 5
            // * from [book.csv]".
            if(rows>0)
            {
                selectClause = "select top "+rows.ToString() + " * from [" + fileNameNoPath + "]";
            }

            using (OleDbConnection cn = new OleDbConnection(csvConnectionString.ConnectionString))
            {
                using (OleDbCommand csvCommand = new OleDbCommand())
                {
                    csvCommand.Connection = cn;
                    csvCommand.CommandText = selectClause;

                    cn.Open();

                    dataTable = new DataTable();
                    // CloseConnection ties the connection to the reader, so loading the table also
                    // closes it before the using block disposes it.
                    dataTable.Load(csvCommand.ExecuteReader(CommandBehavior.CloseConnection));
                }
            }
            
            // Validation runs after the load because the columns are only known once the header
            // has been read.
            Validate(dataTable);
            
            return dataTable;
        }

        /// <summary>
        /// Throws an Exception if supplied datatable does not have the required columns and information
        /// </summary>
        private void Validate(DataTable dataTable)
        {
            // An empty file or one with only a header passes without checks, so callers can get a
            // table with no rows and unchecked columns.
            if (dataTable != null && dataTable.Rows.Count>0)
            {
                // Extra columns are refused before the named checks run, so a file with four
                // columns fails here even if all three required names are present.
                if (dataTable.Columns.Count > 3)
                {
                    throw new Exception("More columns than expected found. Please ensure you only have Fax Number,Name,Company in your CSV File");
                }

                if (dataTable.Columns.Contains("Fax Number") == false)
                {
                    throw new Exception("Fax Number column required was not found");
                }

                if (dataTable.Columns.Contains("Name") == false)
                {
                    throw new Exception("Name column required was not found");
                }

                if (dataTable.Columns.Contains("Company") == false)
                {
                    throw new Exception("Company column required was not found");
                }
                
            }

        }
        /// <summary>
        /// Ensures the file name has been set and the file exists
        /// Otherwise throws an Exception
        /// </summary>
        void ValidateFile()
        {
            // Both constructors and the setter refuse null or empty names, so this only fires when
            // the parameterless constructor is used and FileName is never set.
            if (String.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("FileName is not set");
            }

            if (File.Exists(fileName) == false)
            {
                throw new FileNotFoundException(
                    String.Format("FileName {0} supplied does not exist", fileName));
            }
        }
    }
}
