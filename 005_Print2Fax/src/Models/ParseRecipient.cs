using System;

namespace Print2Fax.Models
{
    public class ParseRecipient
    {
        #region public members

        // recipient data
        public string Company;
        public string FaxNumber;
        public int iFirstPage;
        public int iLastPage;
        public string RecipientName;

        #endregion

        /// <summary>
        /// Reads one recipient of a group file. The fields are reset first, so a false return or an
        /// exception leaves them empty or zero, never holding the previous recipient.
        /// </summary>
        public bool ParseRecipientFile(string sGRPFilename, int iRecipient)
        {
            RecipientName = string.Empty;
            Company = string.Empty;
            FaxNumber = string.Empty;
            iFirstPage = 0;
            iLastPage = 0;

            // Null and empty both count as a missing name.
            if (String.IsNullOrEmpty(sGRPFilename))
                throw new ArgumentNullException("sGRPFilename");

            // The whole path is lower-cased so that ".grp" matches whatever its case. The result
            // therefore also carries a lower-cased path. Every ".grp" in the path is replaced, not
            // only the extension. For example, "c:\fax\job.grp" with recipient 7 becomes
            // "c:\fax\job0007.txt".
            string sRecipientFilename = sGRPFilename.ToLower();

            // derive name of recipient file by replacing GRP extension on the Grp File
            // with #### followed by .TXT
            sRecipientFilename = sRecipientFilename.Replace(".grp", String.Format("{0:0000}.txt", iRecipient));

            // get the information from the Recipient File
            string sRecipientFaxNumber = IniFiles.Read.GetIniFileString(sRecipientFilename, "RecipientData", "Tokens", "");
            // An empty or absent Tokens entry means there is no such recipient. The page fields
            // then stay at 0.
            if (String.IsNullOrEmpty(sRecipientFaxNumber))
            {
                return false;
            }

            // get First and Last page of the Recipient
            iFirstPage = Convert.ToInt32(IniFiles.Read.GetIniFileString(sRecipientFilename, "RecipientData",
                            "Recipient First Page", ""));
            // The page range is read before the tokens are parsed. Each value must be an integer
            // string, or Convert throws.
            iLastPage = Convert.ToInt32(IniFiles.Read.GetIniFileString(sRecipientFilename, "RecipientData",
                            "Recipient Last Page", ""));

            // parse the recipient string (appears in the address book in Worldox)
            // extract the information needed until we reach the end of the string
            while (sRecipientFaxNumber.Contains("%{"))
            {
                // starting position
                int iStart = sRecipientFaxNumber.IndexOf("%{");

                // identify end position
                int iEnd = sRecipientFaxNumber.IndexOf("}", iStart + 1);
                // a token with no closing brace ends the parsing
                if (iEnd < 0)
                    break;

                // get the substring
                string sToken = sRecipientFaxNumber.Substring(iStart, iEnd - iStart + 1);

                // remove the substring from the original string
                sRecipientFaxNumber = sRecipientFaxNumber.Remove(iStart, iEnd - iStart + 1);

                // if we find a match get the data and store it in the recipient fields
                string sTempToken = sToken.ToLower();
                // Matching uses the lower-cased copy, so prefixes are case-insensitive. The value
                // is cut from sToken and keeps its original case. Here 12 is the length of
                // "%{recptname:", and the trailing 1 drops the closing "}". For example,
                // "%{RecptName:Ann}" gives "Ann". Tokens with other prefixes are removed and
                // ignored. If a prefix repeats, the last one wins.
                if (sTempToken.StartsWith("%{recptname:", StringComparison.Ordinal))
                {
                    string value = sToken.Substring(12, sToken.Length - 12 - 1);
                    RecipientName = value;
                }
                else if (sTempToken.StartsWith("%{company:", StringComparison.Ordinal))
                {
                    // 10 is the length of "%{company:".
                    string value = sToken.Substring(10, sToken.Length - 10 - 1);
                    Company = value;
                }
                else if (sTempToken.StartsWith("%{faxnumber:", StringComparison.Ordinal))
                {
                    // 12 is the length of "%{faxnumber:".
                    string value = sToken.Substring(12, sToken.Length - 12 - 1);
                    FaxNumber = value;
                }
            }

            return true;
        }
    }
}
