/*
 * Writes fax address book contacts to a CSV file with three fixed columns, taking them from either
 * a DataTable or an IContactStore. Both paths open the file named by FileName with
 * FileMode.Create, which replaces any existing file. Each writes a header line of Name, Company
 * and Fax Number, then one quoted line per contact, with every field passed through EscapeQuotes.
 * FileName must be set by the constructor or the property before writing; both reject a null or
 * empty name.
 */
using System;
using System.Text;
using ContactStoreProvider;
using System.Data;
using System.IO;

namespace P2FDataAccess
{
    public class AddressBookCSVWriter
    {
        /// <summary>
        /// Stays empty until the constructor or FileName sets it, and is passed unchanged to
        /// File.Open by both write paths.
        /// </summary>
        private string fileName = string.Empty;

        public AddressBookCSVWriter()
            : base()
        {
        }

        public AddressBookCSVWriter(string fileName)
            : this()
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            this.fileName = fileName;
        }
        /// <summary>
        /// FileName to write to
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

        public int WriteRecords(IContactStore contactStore)
        {
            return WriteRecords(contactStore, -1);
        }
        public int WriteRecords(DataTable contactStore)
        {
            return WriteRecords(contactStore, -1);
        }

        /// <summary>
        /// Returns the number of contact lines written, not counting the header. The table must
        /// have Name, Company and Fax Number columns, because each row is read through those names.
        /// </summary>
        public int WriteRecords(DataTable contactStore, int rows)
        {
            int contactsWritten = 0;

            // Each field is wrapped in double quotes, with a quote inside it doubled, and each line
            // ends with the platform newline.
            string rowFormatString = "\"{0}\",\"{1}\",\"{2}\"" + Environment.NewLine;

            StringBuilder sb = new StringBuilder();

            // The header order, Name then Company then Fax Number, is also the column order of
            // every data line written below.
            string row = string.Format(rowFormatString, "Name", "Company", "Fax Number");
            string allRows = string.Empty;

            byte[] info = null;

            using (FileStream fs = File.Open(this.FileName, FileMode.Create, FileAccess.Write))
            {
                // Encoding.ASCII turns each character outside the ASCII range into a question
                // mark, so an accented name is written that way in the file.
                info = Encoding.ASCII.GetBytes(row);
                fs.Write(info, 0, info.Length);

                foreach (DataRow dataRow in contactStore.Rows)
                {
                    // Deleted rows are skipped because reading their fields through the indexer
                    // throws DeletedRowInaccessibleException.
                    if (dataRow.RowState != DataRowState.Deleted)
                    {
                        // A row is written when at least one of its three fields has visible text.
                        // DBNull turns into an empty string through ToString, so a row whose three
                        // fields are all null or blank is left out and not counted.
                        if (string.IsNullOrWhiteSpace(dataRow["Name"].ToString()) == false ||
                            string.IsNullOrWhiteSpace(dataRow["Company"].ToString()) == false ||
                            string.IsNullOrWhiteSpace(dataRow["Fax Number"].ToString()) == false)
                        {
                            row = string.Format(rowFormatString,
                            EscapeQuotes(dataRow["Name"]),
                            EscapeQuotes(dataRow["Company"]),
                            EscapeQuotes(dataRow["Fax Number"]));

                            info = Encoding.ASCII.GetBytes(row);
                            fs.Write(info, 0, info.Length);

                            contactsWritten++;
                        }
                    }
                }
            }

            return contactsWritten;
        }

        /// <summary>
        /// Writes every contact the store lists, with no filter for blank contacts, and returns the
        /// store's Records value rather than a count kept by this loop.
        /// </summary>
        public int WriteRecords(IContactStore contactStore, int rows)
        {
            string rowFormatString = "\"{0}\",\"{1}\",\"{2}\"" + Environment.NewLine;

            StringBuilder sb = new StringBuilder();

            string row = string.Format(rowFormatString, "Name", "Company", "Fax Number");
            string allRows = string.Empty;

            byte[] info = null;

            using (FileStream fs = File.Open(this.FileName, FileMode.Create, FileAccess.Write))
            {
                info = Encoding.ASCII.GetBytes(row);
                fs.Write(info, 0, info.Length);

                foreach (Contact contact in contactStore.ListContacts())
                {
                    row = string.Format(rowFormatString, EscapeQuotes(contact.Name), EscapeQuotes(contact.Company), EscapeQuotes(contact.FaxNumber));

                    info = Encoding.ASCII.GetBytes(row);
                    fs.Write(info, 0, info.Length);
                }
            }

            return contactStore.Records;
        }
        /// <summary>
        /// Doubles each double quote in a field, so the field stays inside its own quotes.
        /// </summary>
        private static string EscapeQuotes(object field)
        {
            // A null field gives null, which string.Format renders as an empty field. For example,
            // the text 5" disk becomes 5"" disk and is written as "5"" disk".
            return field?.ToString().Replace("\"", "\"\"");
        }

        /// <summary>
        /// Ensures the file name has been set
        /// Otherwise throws an Exception
        /// </summary>
        void ValidateFile()
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new InvalidOperationException("FileName is not set");
            }
        }
    }
}
