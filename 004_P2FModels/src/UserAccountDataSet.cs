/*
 * Builds in code a typed DataSet with two tables, UserAccount and DefaultCoverPage, plus typed row
 * classes whose properties read and write the named columns. Reads go through Field, which turns
 * DBNull into a default, so a fresh row returns empty strings, zeros, false and
 * DateTimeOffset.MinValue instead of throwing. The table and column names set here are the names
 * the DataSet uses when reading and writing XML.
 */
using System;
using System.Data;

namespace P2FModels
{
    /// <summary>
    /// Typed DataSet of the saved account file: the user's login and defaults, and the default
    /// cover page kept for a signed-out user.
    /// </summary>
    public class UserAccountDataSet : DataSet
    {
        public UserAccountDataTable UserAccount { get; private set; }
        public DefaultCoverPageDataTable DefaultCoverPage { get; private set; }

        /// <summary>
        /// Both tables are created and added here, so neither property is null after construction.
        /// </summary>
        public UserAccountDataSet()
        {
            DataSetName = "UserAccountDataSet";
            UserAccount = new UserAccountDataTable();
            DefaultCoverPage = new DefaultCoverPageDataTable();
            Tables.Add(UserAccount);
            Tables.Add(DefaultCoverPage);
        }

        /// <summary>
        /// The cast unboxes, so T must be exactly the column's type: CustomerId, an int column,
        /// reads as int, and reading it as long would throw InvalidCastException.
        /// </summary>
        private static T Field<T>(DataRow row, string column, T defaultValue)
        {
            return row.IsNull(column) ? defaultValue : (T)row[column];
        }

        /// <summary>
        /// TypedTableBase gives typed enumeration; the overrides below make NewRow, Load and Clone
        /// produce UserAccountRow and UserAccountDataTable.
        /// </summary>
        public class UserAccountDataTable : TypedTableBase<UserAccountRow>
        {
            public UserAccountDataTable()
            {
                TableName = "UserAccount";
                // The column names are repeated as string literals in the row properties, so
                // renaming a column needs both places changed.
                Columns.Add("Username", typeof(string));
                Columns.Add("Password", typeof(string));
                Columns.Add("CustomerId", typeof(int));
                Columns.Add("Session", typeof(bool));
                Columns.Add("AccessToken", typeof(string));
                Columns.Add("RefreshToken", typeof(string));
                Columns.Add("AccessTokenExpiresIn", typeof(int));
                // AccessTokenExpiresIn is an int and AccessTokenExpiresAt a DateTimeOffset; this
                // class never derives one from the other.
                Columns.Add("AccessTokenExpiresAt", typeof(DateTimeOffset));
                Columns.Add("DefaultAddressBook", typeof(string));
                Columns.Add("DefaultCoverSheet", typeof(int));
                Columns.Add("DefaultCoverName", typeof(string));
                Columns.Add("ServerDefaultCoverID", typeof(string));
                Columns.Add("ServerDefaultCoverName", typeof(string));
            }

            /// <summary>
            /// Rows[index] throws IndexOutOfRangeException when the table has too few rows, as with
            /// index 0 of an empty table.
            /// </summary>
            public UserAccountRow this[int index] { get { return (UserAccountRow)Rows[index]; } }

            /// <summary>
            /// The new row stays detached until it is added with Rows.Add.
            /// </summary>
            public UserAccountRow NewUserAccountRow() { return (UserAccountRow)NewRow(); }

            /// <summary>
            /// GetRowType and NewRowFromBuilder must agree, or the cast in NewUserAccountRow fails.
            /// </summary>
            protected override Type GetRowType() { return typeof(UserAccountRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UserAccountRow(builder); }

            /// <summary>
            /// Clone and Copy call CreateInstance, so their results keep the typed table and its
            /// columns.
            /// </summary>
            protected override DataTable CreateInstance() { return new UserAccountDataTable(); }
        }

        public class UserAccountRow : DataRow
        {
            /// <summary>
            /// Internal, so rows come only from the table's NewRowFromBuilder.
            /// </summary>
            internal UserAccountRow(DataRowBuilder builder) : base(builder) { }

            public string Username { get { return Field(this, "Username", ""); } set { this["Username"] = value; } }
            public string Password { get { return Field(this, "Password", ""); } set { this["Password"] = value; } }
            public int CustomerId { get { return Field(this, "CustomerId", 0); } set { this["CustomerId"] = value; } }
            public bool Session { get { return Field(this, "Session", false); } set { this["Session"] = value; } }
            public string AccessToken { get { return Field(this, "AccessToken", ""); } set { this["AccessToken"] = value; } }
            public string RefreshToken { get { return Field(this, "RefreshToken", ""); } set { this["RefreshToken"] = value; } }
            public int AccessTokenExpiresIn { get { return Field(this, "AccessTokenExpiresIn", 0); } set { this["AccessTokenExpiresIn"] = value; } }
            /// <summary>
            /// A missing expiry reads as DateTimeOffset.MinValue, earlier than any real time.
            /// </summary>
            public DateTimeOffset AccessTokenExpiresAt { get { return Field(this, "AccessTokenExpiresAt", DateTimeOffset.MinValue); } set { this["AccessTokenExpiresAt"] = value; } }
            public string DefaultAddressBook { get { return Field(this, "DefaultAddressBook", ""); } set { this["DefaultAddressBook"] = value; } }
            public int DefaultCoverSheet { get { return Field(this, "DefaultCoverSheet", 0); } set { this["DefaultCoverSheet"] = value; } }
            public string DefaultCoverName { get { return Field(this, "DefaultCoverName", ""); } set { this["DefaultCoverName"] = value; } }
            public string ServerDefaultCoverID { get { return Field(this, "ServerDefaultCoverID", ""); } set { this["ServerDefaultCoverID"] = value; } }
            public string ServerDefaultCoverName { get { return Field(this, "ServerDefaultCoverName", ""); } set { this["ServerDefaultCoverName"] = value; } }
        }

        public class DefaultCoverPageDataTable : TypedTableBase<DefaultCoverPageRow>
        {
            public DefaultCoverPageDataTable()
            {
                TableName = "DefaultCoverPage";
                Columns.Add("DefaultCoverName", typeof(string));
            }

            public DefaultCoverPageRow this[int index] { get { return (DefaultCoverPageRow)Rows[index]; } }

            public DefaultCoverPageRow NewDefaultCoverPageRow() { return (DefaultCoverPageRow)NewRow(); }

            protected override Type GetRowType() { return typeof(DefaultCoverPageRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new DefaultCoverPageRow(builder); }

            /// <summary>
            /// Gives Clone and Copy a typed DefaultCoverPageDataTable with its single column.
            /// </summary>
            protected override DataTable CreateInstance() { return new DefaultCoverPageDataTable(); }
        }

        public class DefaultCoverPageRow : DataRow
        {
            internal DefaultCoverPageRow(DataRowBuilder builder) : base(builder) { }

            public string DefaultCoverName { get { return Field(this, "DefaultCoverName", ""); } set { this["DefaultCoverName"] = value; } }
        }
    }
}
