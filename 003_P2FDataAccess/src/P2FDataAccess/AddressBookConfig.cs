/*
 * Keeps contact stores (address books) in sync with edits made in a DataTable, and manages the XML
 * files behind those stores. Each store is reached through a lazily created local or remote
 * IContactStoreProvider, chosen by asking the remote provider whether it knows the table's name.
 * The two save methods walk the table's rows by RowState. SaveContactStoreDataTable applies the
 * changes to the contact store and, when editing is allowed, to the remote provider picked by
 * OutlookExchangeType. SaveContactStoreDataTableSYNC sends the same changes to that provider
 * alone, and OverwriteContactStoreDataTable replaces the store's contents outright. The rest reads
 * store and contact XML files, adds single contacts, and renames address book folders along with
 * the names recorded inside them.
 */
using ContactStoreProvider;
using log4net;
using DorroVo;
using P2FModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using Contact = DorroVo.Contact;

namespace P2FDataAccess
{
    /// <summary>
    /// Every member is static, so the two provider fields and the GlobalData providers assigned by
    /// the save methods are shared by every caller in the process.
    /// </summary>
    public static class AddressBookConfig
    {
        /// <summary>Address book name prefix to indicate remote Outlook</summary>
        public static string OutlookAddressBookNamePrefix = "Outlook-";

        /// <summary>Address book name prefix to indicate Exchange</summary>
        public static string ExchangeAddressBookNamePrefix = "Exchange-";

        /// <summary>
        /// This prefix is readonly, while the two prefixes above are plain static fields that any
        /// code can reassign.
        /// </summary>
        public static readonly string Office365AddressBookNamePrefix = "Office365-";

        /// <summary>For the logging</summary>
        private static ILog log = LogManager.GetLogger("Configuration AddressBook");

        /// <summary>Contact store provider for resource folder file system</summary>
        private static IContactStoreProvider localContactStoreProvider;

        /// <summary>Contact store provider for remote shared location file system</summary>
        private static IContactStoreProvider remoteContactStoreProvider;

        /// <summary>Return contact store provider based on contact store name</summary>
        /// <param name="contactStoreName">address book name</param>
        /// <returns>contact store provider which is local or remote</returns>
        public static IContactStoreProvider GetContactStoreProvider(string contactStoreName)
        {
            // The remote provider is asked first, and a name it reports as existing is served
            // remotely. Any other name, including one that neither provider knows, falls through
            // to the local provider. This call is the first use of the remote provider, so it is
            // created here if no earlier code has created it.
            if (RemoteContactStoreProvider.Exists(contactStoreName))
            {
                return RemoteContactStoreProvider;
            }
            return LocalContactStoreProvider;
        }

        /// <summary>Singleton contact store provider for local file system files</summary>
        public static IContactStoreProvider LocalContactStoreProvider
        {
            get
            {
                // Created on the first read and then reused, so every lookup through
                // GetContactStoreProvider gets the same instance.
                if (localContactStoreProvider == null)
                {
                    localContactStoreProvider = new LocalContactStoreProvider();
                }
                return localContactStoreProvider;
            }
        }

        /// <summary>Singleton contact store provider for files located on a remote shared server/file system</summary>
        public static IContactStoreProvider RemoteContactStoreProvider
        {
            get
            {
                // Same lazy pattern as the local provider: built on the first read and reused for
                // the rest of the process.
                if (remoteContactStoreProvider == null)
                {
                    remoteContactStoreProvider = new RemoteContactStoreProvider();
                }
                return remoteContactStoreProvider;
            }
        }

        /// <summary>Convert row from datatable to contact</summary>
        /// <param name="contactRow"></param>
        /// <returns></returns>
        public static Contact ConvertContact(DataRow contactRow)
        {
            // Columns are looked up by name, so a table without "id", "name", "company" or "fax
            // number" columns throws. A DBNull cell turns into an empty string through ToString,
            // so a row with no company gives Company == "" rather than null.
            return new Contact
            {
                ID = contactRow["id"].ToString(),
                Name = contactRow["name"].ToString(),
                Company = contactRow["company"].ToString(),
                Fax = contactRow["fax number"].ToString()
            };
        }

        //for handling the null values
        private static void RemoveNullValue(List<ContactStoreProvider.Contact> contacts)
        {
            // Replaces null Company, FaxNumber and Name with "" on the listed objects themselves.
            // The lookups in the save methods and in GetContactStoreDataTable call
            // c.Company.Equals(...) and the like on these objects, and those calls would throw
            // NullReferenceException on a null field.
            foreach (ContactStoreProvider.Contact item in contacts)
            {
                if (item.Company == null)
                    item.Company = "";
                if (item.FaxNumber == null)
                    item.FaxNumber = "";
                if (item.Name == null)
                    item.Name = "";
            }
        }

        //for converting Contact to Outlook/Exchange
        private static Contact GetContact(ContactStoreProvider.Contact existingContact)
        {
            // Maps a store contact to the DorroVo Contact that the remote providers accept,
            // renaming ContactId to ID and FaxNumber to Fax.
            return new Contact
            {
                ID = existingContact.ContactId,
                Name = existingContact.Name,
                Fax = existingContact.FaxNumber,
                Company = existingContact.Company
            }; ;
        }

        //for converting Contact to Outlook/Exchange
        private static Contact GetContact(string id, string name, string company, string faxnumber)
        {
            // The parameters come in the order id, name, company, faxnumber. Callers pass company
            // before fax, which is not the order of the property assignments below.
            return new Contact
            {
                ID = id,
                Name = name,
                Fax = faxnumber,
                Company = company
            }; ;
        }

        /// <summary>Overwrite the contact file with all rows in datatable</summary>
        /// <param name="dataTable">data table to save</param>
        /// <exception cref="CannotModifyContactException"></exception>
        public static void OverwriteContactStoreDataTable(DataTable dataTable)
        {
            try
            {
                // The table's name doubles as the store name, so a table must be named after an
                // existing address book before it can be saved.
                string addressBookName = dataTable.TableName;
                var contactStore = GetContactStoreProvider(addressBookName).Get(addressBookName);
                try
                {
                    // Clearing is tried in one call first. If it throws for any reason, the catch
                    // below removes the contacts one by one instead.
                    contactStore.DeleteAllContact();
                }
                catch
                {
                    // Fallback clear: nulls are blanked first, and then contacts are deleted from
                    // the last index down to 0. With three contacts the order is 2, 1, 0.
                    var existingContacts = contactStore.ListContacts();
                    RemoveNullValue(existingContacts);
                    //delete in reverse order
                    for (int i = existingContacts.Count - 1; i >= 0; i--)
                    {
                        contactStore.DeleteContact(existingContacts[i]);
                    }
                }

                List<ContactStoreProvider.Contact> contactsToAdd = new List<ContactStoreProvider.Contact>();
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    // A Deleted row has no Current version, so reading it below would throw
                    // DeletedRowInaccessibleException. Such rows are skipped, and they disappear
                    // from the store because everything was cleared above.
                    if (dataRow.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    string contactId = dataRow["ID", DataRowVersion.Current].ToString();
                    string contactName = dataRow["Name", DataRowVersion.Current].ToString();
                    string contactCompany = dataRow["Company", DataRowVersion.Current].ToString();
                    string contactFaxNumber = dataRow["Fax Number", DataRowVersion.Current].ToString();
                    // A row is kept if any one of name, company or fax holds more than whitespace;
                    // the ID does not count. A row with ID "7" and the other three blank is
                    // dropped, while one with only a fax number is kept.
                    if (!string.IsNullOrWhiteSpace(contactName) || !string.IsNullOrWhiteSpace(contactCompany) || !string.IsNullOrWhiteSpace(contactFaxNumber))
                    {
                        ContactStoreProvider.Contact newContactEntry = new ContactStoreProvider.Contact
                        {
                            ContactId = contactId, //contactId only used for updates
                            Name = contactName,
                            FaxNumber = contactFaxNumber,
                            Company = contactCompany
                        };
                        contactsToAdd.Add(newContactEntry);
                    }
                }
                // All surviving rows go to the store in one AddContacts call, and the call is
                // skipped when nothing is left. An empty table therefore just leaves the store
                // cleared.
                if (contactsToAdd.Count > 0)
                {
                    contactStore.AddContacts(contactsToAdd);
                }
            }
            catch (Exception ex)
            {
                log.Error("SaveContactStoreDataTable Error :", ex);
                // Any failure during clearing or adding is logged with its full exception and
                // raised again as CannotModifyContactException, which carries only the message
                // text.
                throw new CannotModifyContactException(ex.Message);
            }
        }

        /// <summary>
        /// Replays the table's pending row changes (Added, Deleted, Modified) on the remote
        /// provider named by the credential, and reports the outcome through the returned Response
        /// rather than by throwing. isExchange is not read in this method.
        /// </summary>
        public static Response SaveContactStoreDataTableSYNC(DataTable dataTable, bool isExchange, OutlookExchangeCredential OutlookExchangeCredential)
        {
            //return status
            Response status = new Response();
            // The status stays unsuccessful until the very end, so every early return below
            // reports failure unless it returns a provider's own Response.
            status.Success = false;
          

            try
            {
                // A null table returns unsuccessful with no message and makes no provider calls.
                if (dataTable == null) { return status; }
                log.InfoFormat("Initiating the process to save and sync the contacts in Outlook/Exchange/Office 365");
                string addressBookName = dataTable.TableName;
                // The store is resolved and its contacts listed and null-blanked, but the loop
                // below works only from the table's row versions.
                var contactStore = GetContactStoreProvider(addressBookName).Get(addressBookName);
                List<ContactStoreProvider.Contact> existingContacts = contactStore.ListContacts();
                RemoveNullValue(existingContacts); //to handle the blank values for name, company and fax number

                bool isExchangeEnable = false;
                bool isOffice365Enable = false;
                bool isOutLookEnable = false;

                //Exchange/Outlook contact creation part 
                if (OutlookExchangeCredential != null)
                {
                   
                    // Remote providers are set up only for an editable credential. Otherwise all
                    // three flags stay false and the row loop makes no remote calls.
                    if (OutlookExchangeCredential.IsEditable)
                    {
                        log.InfoFormat("Validating the changes that need to be save.");

                        bool areChangesExist = false;
                        // Stops at the first Added, Modified or Deleted row. A table of only
                        // Unchanged rows leaves areChangesExist false, so no connection is
                        // attempted.
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Modified
                                 || dataRow.RowState == DataRowState.Added)
                            {
                                areChangesExist = true;
                                break;
                            }
                        }

                        #region Exchange Connection Detail
                        if (areChangesExist)
                        {
                            // At most one of the three Type branches matches, so at most one of
                            // the enable flags becomes true.
                            if (OutlookExchangeCredential.Type == OutlookExchangeType.EXCHANGE)
                            {
                                isExchangeEnable = true;
                                log.Info("Connecting with Exchange");
                                // The email is decrypted and checked with HasExchangeProvider. A
                                // provider already held for that email is reused; otherwise a new
                                // ExchangeContactProvider is built from the decrypted email and
                                // password and stored globally for later calls.
                                if (!P2FDataAccessService.HasExchangeProvider(Cryptography.Decrypt(OutlookExchangeCredential.Email, "cpf")))
                                {
                                    GlobalData.ExchangeProvider = new ExchangeContactProvider(Cryptography.Decrypt(OutlookExchangeCredential.Email, "cpf"), Cryptography.Decrypt(OutlookExchangeCredential.Password, "cpf"));
                                }
                                // A missing provider, or one with no service, ends the save with
                                // Message "NoExchangeProvider" before any row is touched.
                                if (GlobalData.ExchangeProvider == null || !GlobalData.ExchangeProvider.HasService)
                                {
                                    log.InfoFormat("Unable to connect with Exchange");
                                    status.Message = "NoExchangeProvider";
                                    return status;
                                }
                            }
                            #endregion Exchange Connection Detail

                            #region Office365 Connection Detail
                            if (OutlookExchangeCredential.Type == OutlookExchangeType.OFFICE365)
                            {
                                isOffice365Enable = true;
                                log.Info("Connecting with Office 365");
                                // The provider is rebuilt when none exists or the current one has
                                // no service. Because of ||, HasService on the existing provider
                                // is read only when HasOffice365Provider returns true.
                                if (!P2FDataAccessService.HasOffice365Provider() || !GlobalData.Office365Provider.HasService)
                                {
                                    GlobalData.Office365Provider = new Office365ContactProvider(ConfigSettings.Office365ClientId);
                                }
                                if (GlobalData.Office365Provider == null)
                                {
                                    status.Message = "NoOffice365Provider";
                                    return status;
                                }
                                if (!GlobalData.Office365Provider.HasService)
                                {
                                    // After a rebuild that still has no service, IsCancelled tells
                                    // a cancelled login apart from a failed connection, and each
                                    // case gets its own message.
                                    if (GlobalData.Office365Provider.IsCancelled)
                                    {
                                        status.Message = "Login canceled by user.";
                                    }
                                    else
                                    {
                                        log.InfoFormat("Unable to connect with Office365");
                                        status.Message = "Unable to connect to Office 365 server, please try again.";
                                    }
                                    return status;
                                }
                            }
                            #endregion Office365 Connection Detail

                            #region Outlook Connection Detail
                            // An OutLookContactProvider is built fresh on every save of this type,
                            // replacing whatever GlobalData held before.
                            if (OutlookExchangeCredential.Type == OutlookExchangeType.OUTLOOK)
                            {
                                isOutLookEnable = true;
                                log.Info("Connecting with Outlook");
                                //Initializing Outlook Provider
                                GlobalData.OutLookProvider = new OutLookContactProvider();
                            }

                            #endregion Outlook Connection Detail
                        }


                    }

                    // This log line runs for any non-null credential, whether or not a provider
                    // was set up above.
                    log.InfoFormat("Iterating each contacts from the address book {0}", OutlookExchangeCredential.AddressBookName);
                }
                //Exchange/Outlook contact creation part completed

                StringBuilder sbRowsWithOriginalValuesNotFound = new StringBuilder();
                // Counts only the Modified rows whose remote update threw; the count is used in
                // the summary message after the loop.
                int idxRowNumber = 0;
                foreach (DataRow dataRow in dataTable.Rows)
                {

                    //For Exchange
                    string contactId_ID_column = "";
                    string contactInfoName = "";
                    string contactInfoCompany = "";
                    string contactInfoFaxNumber = "";

                    //For exchange old contact data
                    string contactId_old_ID_column = "";
                    string contactInfoName_old = "";
                    string contactInfoCompany_old = "";
                    string contactInfoFaxNumber_old = "";

                    //Get Original Value for deleted and modifed rows
                    if (dataRow.RowState != DataRowState.Added)
                    {
                        // An Added row has no Original version and reading it would throw, so the
                        // old values are read only for Deleted, Modified and Unchanged rows. For
                        // Added rows contactId_old_ID_column stays "".
                        contactId_old_ID_column = dataRow["ID", DataRowVersion.Original].ToString();
                        contactInfoName_old = dataRow["Name", DataRowVersion.Original].ToString();
                        contactInfoCompany_old = dataRow["Company", DataRowVersion.Original].ToString();
                        contactInfoFaxNumber_old = dataRow["Fax Number", DataRowVersion.Original].ToString();
                    }

                    //Get Current Value for Added and modified rows
                    if (dataRow.RowState != DataRowState.Deleted)
                    {
                        // A Deleted row has no Current version, so current values are read only
                        // for the other states. The current ID is never read, so every GetContact
                        // call below passes the original ID, which is "" for Added rows.
                        contactInfoName = dataRow["Name", DataRowVersion.Current].ToString();
                        contactInfoCompany = dataRow["Company", DataRowVersion.Current].ToString();
                        contactInfoFaxNumber = dataRow["Fax Number", DataRowVersion.Current].ToString();
                    }

                    // Unchanged rows reach the default branch and cause no remote calls.
                    switch (dataRow.RowState)
                    {
                        case DataRowState.Added:
                            {
                                if (isExchangeEnable)
                                {
                                    log.Info("Exchange Contact Creating ...");
                                    // For these two provider types, the category "Private Contact
                                    // Folder" sends the contact to a named folder through
                                    // PrivateFoldersContacts. Any other category uses the
                                    // provider's own create, delete or update method.
                                    if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                    {
                                        // On create the old-name argument is "" because an added
                                        // row has no earlier name. The operation is picked by the
                                        // string "Create", "Delete" or "Update".
                                        GlobalData.ExchangeProvider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, "", GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), "Create");
                                    }
                                    else
                                    {
                                        GlobalData.ExchangeProvider.CreateContact(GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber));
                                    }
                                }
                                if (isOffice365Enable)
                                {
                                    log.Info("Office 365 Contact Creating ...");
                                    if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                    {
                                        GlobalData.Office365Provider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, "", GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), "Create");
                                    }
                                    else
                                    {
                                        GlobalData.Office365Provider.CreateContact(GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber));
                                    }
                                }
                                if (isOutLookEnable)
                                {
                                    log.Info("Outlook Contact Creating ...");
                                    // The Outlook branch checks a different category string,
                                    // "Contact Folder", than the other two providers.
                                    if (OutlookExchangeCredential.FolderCategory == "Contact Folder")
                                    {
                                        GlobalData.OutLookProvider.ContactsFolderMembersOperations(OutlookExchangeCredential.FolderName, "", GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), "Create");
                                    }
                                    else
                                    {
                                        // contactId_ID_column is passed by ref and starts as ""
                                        // for each row. Whatever the provider writes back into it
                                        // is not read again in this loop.
                                        GlobalData.OutLookProvider.AddOutlookContacts(ref contactId_ID_column, OutlookExchangeCredential, GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber));
                                    }
                                }
                            }
                            break;
                        case DataRowState.Deleted:
                            {
                                if (isExchangeEnable)
                                {
                                    log.Info("Exchange Contact Deleting ...");
                                    if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                    {
                                        // Deletes go out with the row's Original values, and its
                                        // original name doubles as the key argument of
                                        // PrivateFoldersContacts.
                                        GlobalData.ExchangeProvider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, contactInfoName_old, GetContact(contactId_old_ID_column, contactInfoName_old, contactInfoCompany_old, contactInfoFaxNumber_old), "Delete");
                                    }
                                    else
                                    {
                                        // An unsuccessful delete returns the provider's Response
                                        // at once. Rows already processed stay applied remotely,
                                        // and later rows are not processed.
                                        Response deleteResponse = GlobalData.ExchangeProvider.DeleteContact(GetContact(contactId_old_ID_column, contactInfoName_old, contactInfoCompany_old, contactInfoFaxNumber_old));
                                        if (!deleteResponse.Success)
                                        {
                                            return deleteResponse;
                                        }
                                    }
                                }
                                if (isOffice365Enable)
                                {
                                    log.Info("Office 365 Contact Deleting ...");
                                    if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                    {
                                        GlobalData.Office365Provider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, contactInfoName_old, GetContact(contactId_old_ID_column, contactInfoName_old, contactInfoCompany_old, contactInfoFaxNumber_old), "Delete");
                                    }
                                    else
                                    {
                                        Response deleteResponse = GlobalData.Office365Provider.DeleteContact(GetContact(contactId_old_ID_column, contactInfoName_old, contactInfoCompany_old, contactInfoFaxNumber_old));
                                        if (!deleteResponse.Success)
                                        {
                                            return deleteResponse;
                                        }
                                    }
                                }
                                if (isOutLookEnable)
                                {
                                    log.Info("Outlook Contact Deleting ...");
                                    if (OutlookExchangeCredential.FolderCategory == "Contact Folder")
                                    {
                                        GlobalData.OutLookProvider.ContactsFolderMembersOperations(OutlookExchangeCredential.FolderName, contactInfoName_old, GetContact(contactId_old_ID_column, contactInfoName_old, contactInfoCompany_old, contactInfoFaxNumber_old), "Delete");
                                    }
                                    else
                                    {
                                        // The Outlook delete outside a contact folder gets only
                                        // the original name, not a full contact.
                                        GlobalData.OutLookProvider.DeleteOutlookContacts(ref contactId_ID_column, OutlookExchangeCredential, contactInfoName_old);
                                    }
                                }
                            }
                            break;

                        case DataRowState.Modified:
                            {
                                // Only update failures are caught here; the loop then moves on to
                                // the next row. Exceptions from creates or deletes go to the outer
                                // catch and end the whole save.
                                try
                                {
                                    if (isExchangeEnable)
                                    {
                                        log.Info("Exchange Contact Updating ...");
                                        if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                        {
                                            // The original name tells the provider which existing
                                            // entry to change, and the contact built from current
                                            // values carries the new data.
                                            GlobalData.ExchangeProvider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, dataRow["Name", DataRowVersion.Original].ToString(), GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), "Update");
                                        }
                                        else
                                        {
                                            // Both the original name and the original fax number
                                            // are passed next to the updated contact, so the
                                            // provider has the pre-edit values of both fields.
                                            GlobalData.ExchangeProvider.UpdateContact(GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber),
                                                dataRow["Name", DataRowVersion.Original].ToString(),
                                                dataRow["Fax Number", DataRowVersion.Original].ToString());
                                        }
                                    }
                                    if (isOffice365Enable)
                                    {
                                        log.Info("Office 365 Contact Updating ...");
                                        if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                        {
                                            GlobalData.Office365Provider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, dataRow["Name", DataRowVersion.Original].ToString(), GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), "Update");
                                        }
                                        else
                                        {
                                            GlobalData.Office365Provider.UpdateContact(GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber),
                                                dataRow["Name", DataRowVersion.Original].ToString(),
                                                dataRow["Fax Number", DataRowVersion.Original].ToString());
                                        }
                                    }
                                    if (isOutLookEnable)
                                    {
                                        log.Info("Outlook Contact Updating ...");
                                        if (OutlookExchangeCredential.FolderCategory == "Contact Folder")
                                        {
                                            GlobalData.OutLookProvider.ContactsFolderMembersOperations(OutlookExchangeCredential.FolderName, dataRow["Name", DataRowVersion.Original].ToString(), GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), "Update");
                                        }
                                        else
                                        {
                                            GlobalData.OutLookProvider.UpdateOutlookContacts(ref contactId_ID_column, OutlookExchangeCredential, GetContact(contactId_old_ID_column, contactInfoName, contactInfoCompany, contactInfoFaxNumber), dataRow["Name", DataRowVersion.Original].ToString());
                                        }
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // Each failed update adds one to the count and one line with
                                    // its exception message.
                                    idxRowNumber++;
                                    sbRowsWithOriginalValuesNotFound.AppendLine(ex.Message ?? "");
                                }
                            }
                            break;

                        default:
                            break;
                    }

                }

                // Builds the summary for failed updates. With two failures whose messages are "A"
                // and "B", the text reads "Update failed as 2 contact(s) were not found.", then
                // "Please refresh the contact list and try again.", then "Missing contact(s)
                // (original value)", then "A" and "B", each on its own line.
                if (sbRowsWithOriginalValuesNotFound.Length > 0)
                {
                    sbRowsWithOriginalValuesNotFound.Insert(0, string.Format("Update failed as {0} contact(s) were not found.{1}Please refresh the contact list and try again.{2}Missing contact(s) (original value){3}", idxRowNumber, Environment.NewLine, Environment.NewLine, Environment.NewLine));
                    // This throw is caught by the catch below, so callers get the summary in
                    // status.Message with Success false, never an exception.
                    throw new CannotModifyContactException(sbRowsWithOriginalValuesNotFound.ToString() ?? "");
                }

                status.Success = true;
                return status;
            }
            catch (Exception ex)
            {
                // Any exception, including the summary thrown above, is logged and turned into an
                // unsuccessful Response carrying the exception's message.
                log.Error("SaveContactStoreDataTable Error :", ex);
                status.Message = ex.Message;
                status.Success = false;
                return status;
            }
        }

        /// <summary>
        /// Applies the table's pending changes to the contact store and, when the credential is
        /// editable and rows have changed, repeats each change on the chosen remote provider.
        /// isExchange only decides whether skipped duplicate adds are logged.
        /// </summary>
        public static Response SaveContactStoreDataTable(DataTable dataTable, bool isExchange, OutlookExchangeCredential OutlookExchangeCredential)
        {
            //return status
            Response status = new Response();
            status.Success = false;

            try
            {
                // As in the SYNC variant, a null table gives an unsuccessful status with no
                // message.
                if (dataTable == null) { return status; }
                string addressBookName = dataTable.TableName;
                var contactStore = GetContactStoreProvider(addressBookName).Get(addressBookName);
                // This list is both the lookup source for matching rows to stored contacts and a
                // working copy that the delete branch keeps current.
                List<ContactStoreProvider.Contact> existingContacts = contactStore.ListContacts();
                RemoveNullValue(existingContacts); //to handle the blank values for name, company and fax number
                // New contacts collect here and are written in one batch after the loop. The list
                // is also checked to keep duplicates within this single save out.
                List<ContactStoreProvider.Contact> contactsToAdd = new List<ContactStoreProvider.Contact>();//For Storing data in local store

                bool isExchangeEnable = false;
                bool isOffice365Enable = false;
                bool isOutLookEnable = false;

                //Exchange/Outlook contact creation part 
                if (OutlookExchangeCredential != null)
                {
                    if (OutlookExchangeCredential.IsEditable)
                    {
                        bool areChangesExist = false;
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Modified
                                 || dataRow.RowState == DataRowState.Added)
                            {
                                areChangesExist = true;
                                break;
                            }
                        }

                        #region Exchange Connection Detail
                        if (areChangesExist)
                        {
                            if (OutlookExchangeCredential.Type == OutlookExchangeType.EXCHANGE)
                            {
                                isExchangeEnable = true;
                                log.Info("Connecting with Exchange");
                                if (!P2FDataAccessService.HasExchangeProvider(Cryptography.Decrypt(OutlookExchangeCredential.Email, "cpf")))
                                {
                                    GlobalData.ExchangeProvider = new ExchangeContactProvider(Cryptography.Decrypt(OutlookExchangeCredential.Email, "cpf"), Cryptography.Decrypt(OutlookExchangeCredential.Password, "cpf"));
                                }
                                // A null provider and a provider without service give the same
                                // "NoExchangeProvider" message, and in both cases the save returns
                                // before any local or remote change.
                                if (GlobalData.ExchangeProvider == null)
                                {
                                    status.Message = "NoExchangeProvider";
                                    return status;
                                }
                                if (!GlobalData.ExchangeProvider.HasService)
                                {
                                    status.Message = "NoExchangeProvider";
                                    return status;
                                }
                            }
                            #endregion Exchange Connection Detail

                            #region Office365 Connection Detail
                            if (OutlookExchangeCredential.Type == OutlookExchangeType.OFFICE365)
                            {
                                isOffice365Enable = true;
                                log.Info("Connecting with Office 365");
                                // Same reuse-or-rebuild rule as the SYNC variant: HasService on
                                // the current provider is read only if HasOffice365Provider
                                // returns true.
                                if (!P2FDataAccessService.HasOffice365Provider() || !GlobalData.Office365Provider.HasService)
                                {
                                    GlobalData.Office365Provider = new Office365ContactProvider(ConfigSettings.Office365ClientId);
                                }
                                if (GlobalData.Office365Provider == null)
                                {
                                    status.Message = "NoOffice365Provider";
                                    return status;
                                }
                                if (!GlobalData.Office365Provider.HasService)
                                {
                                    if (GlobalData.Office365Provider.IsCancelled)
                                    {
                                        status.Message = "Login canceled by user.";
                                    }
                                    else
                                    {
                                        log.InfoFormat("Unable to connect with Office 365");
                                        status.Message = "Unable to connect to Office 365 server, please try again.";
                                    }
                                    return status;
                                }
                            }
                            #endregion Office365 Connection Detail

                            #region Outlook Connection Detail
                            // Outlook gets a new provider instance on every save, with no
                            // connection check before the row loop.
                            if (OutlookExchangeCredential.Type == OutlookExchangeType.OUTLOOK)
                            {
                                isOutLookEnable = true;
                                log.Info("Connecting with Outlook");
                                //Initializing Outlook Provider
                                GlobalData.OutLookProvider = new OutLookContactProvider();
                            }

                            #endregion Outlook Connection Detail
                        }


                    }
                }
                //Exchange/Outlook contact creation part completed

                StringBuilder sbRowsWithOriginalValuesNotFound = new StringBuilder();
                int idxRowNumber = 0;

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    //get dataRow value based on dataRow State
                    DataRowVersion dataRowIterationValue = dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Modified ? DataRowVersion.Original : DataRowVersion.Current;

                    string contactId = dataRow["ID", dataRowIterationValue].ToString();
                    string name = dataRow["Name", dataRowIterationValue].ToString();
                    string company = dataRow["Company", dataRowIterationValue].ToString();
                    string faxNumber = dataRow["Fax Number", dataRowIterationValue].ToString();


                    // The blank check uses the version picked above. A Modified row whose original
                    // name, company and fax were all blank is skipped, even if it now has values.
                    if (string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(company) && string.IsNullOrWhiteSpace(faxNumber))
                    {
                        //if all three 3 fields are empty, just skip over as its not to be saved
                        continue;
                    }
                    
                        // A stored contact matches when name, company and fax are all equal
                        // ignoring case under the invariant culture; IDs play no part. "ACME"
                        // matches "Acme". If several stored contacts match, the first one in list
                        // order is used.
                        ContactStoreProvider.Contact existingContactEntry = existingContacts.FirstOrDefault(c => c.Company.Equals(company, StringComparison.InvariantCultureIgnoreCase) &&
                            c.FaxNumber.Equals(faxNumber, StringComparison.InvariantCultureIgnoreCase) &&
                            c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                        string contactId_ID_column = "";
                        switch (dataRow.RowState)
                        {
                            case DataRowState.Added:
                            {
                                if (existingContactEntry != null)
                                {
                                    // An added row equal to a stored contact is never stored
                                    // again. isExchange only decides whether the skip is logged.
                                    if (!isExchange)
                                    {
                                        log.WarnFormat("Contact already exists in contact store with name: {0}, company: {1}, fax number: {2}, contactId: {3}, skipping", name, company, faxNumber, existingContactEntry.ContactId);
                                    }
                                }
                                else
                                {
                                    // SingleOrDefault would throw on two matches, but that cannot
                                    // happen: a contact is put in contactsToAdd only when no match
                                    // is already there, so at most one match exists.
                                    var conflictingContactEntry = contactsToAdd.SingleOrDefault(c => c.Company.Equals(company, StringComparison.InvariantCultureIgnoreCase) &&
                                    c.FaxNumber.Equals(faxNumber, StringComparison.InvariantCultureIgnoreCase) &&
                                    c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                                    if (conflictingContactEntry != null)
                                    {
                                        if (!isExchange)
                                        {
                                            log.WarnFormat("Duplicate request to add a new contact detected for name: {0}, company: {1}, fax number: {2}, skipping", name, company, faxNumber);
                                        }
                                    }
                                    else
                                    {
                                        ContactStoreProvider.Contact newContactEntry = new ContactStoreProvider.Contact
                                        {
                                            ContactId = contactId, //contactId only used for updates
                                            Name = name,
                                            FaxNumber = faxNumber,
                                            Company = company
                                        };
                                        // The new contact is queued for the local batch, while
                                        // each enabled remote provider gets its create call now,
                                        // row by row.
                                        contactsToAdd.Add(newContactEntry);

                                        if (isExchangeEnable)
                                        {
                                            log.Info("Exchange Contact Creating ...");
                                            if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                            {
                                                // Remote creates use the row's current ID and values
                                                // directly, not the queued store contact.
                                                GlobalData.ExchangeProvider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, "", new Contact { ID = contactId, Name = name, Fax = faxNumber, Company = company }, "Create");
                                            }
                                            else
                                            {
                                                GlobalData.ExchangeProvider.CreateContact(new Contact { ID = contactId, Name = name, Fax = faxNumber, Company = company });
                                            }
                                        }
                                        if (isOffice365Enable)
                                        {
                                            log.Info("Office 365 Contact Creating ...");
                                            if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                            {
                                                GlobalData.Office365Provider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, "", new Contact { ID = contactId, Name = name, Fax = faxNumber, Company = company }, "Create");
                                            }
                                            else
                                            {
                                                GlobalData.Office365Provider.CreateContact(new Contact { ID = contactId, Name = name, Fax = faxNumber, Company = company });
                                            }
                                        }
                                        if (isOutLookEnable)
                                        {
                                            log.Info("Outlook Contact Creating ...");
                                            if (OutlookExchangeCredential.FolderCategory == "Contact Folder")
                                            {
                                                GlobalData.OutLookProvider.ContactsFolderMembersOperations(OutlookExchangeCredential.FolderName, "", new Contact { ID = contactId, Name = name, Fax = faxNumber, Company = company }, "Create");
                                            }
                                            else
                                            {
                                                GlobalData.OutLookProvider.AddOutlookContacts(ref contactId_ID_column, OutlookExchangeCredential, new Contact { ID = contactId, Name = name, Fax = faxNumber, Company = company });
                                            }
                                        }
                                    }


                                }

                            }
                                break;
                            case DataRowState.Deleted:
                                // A Deleted row whose original values match no stored contact is
                                // logged and skipped. No remote delete is attempted for it.
                                if (existingContactEntry == null)
                                {
                                    log.Warn("Contact no longer exists in contact store, skipping delete");
                                }
                                else
                                {
                                    log.InfoFormat("Removing contact name: {0}, company: {1}, fax number: {2}, contactId: {3}", existingContactEntry.Name, existingContactEntry.Company, existingContactEntry.FaxNumber, existingContactEntry.ContactId);
                                    // Remote deletes run before the local one, so a remote failure
                                    // that returns early leaves this stored contact in place.
                                    if (isExchangeEnable)
                                    {
                                        log.Info("Exchange Contact Deleting ...");
                                        if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                        {
                                            // The stored contact's values are sent, not the row's,
                                            // so they may differ from the row in letter case.
                                            GlobalData.ExchangeProvider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, existingContactEntry.Name, GetContact(existingContactEntry), "Delete");
                                        }
                                        else
                                        {
                                            // A failed delete returns its own Response at once.
                                            // Rows before this one have already been applied
                                            // locally and remotely (new contacts are written
                                            // first), and rows after it are not processed.
                                            Response deleteResponse = GlobalData.ExchangeProvider.DeleteContact(GetContact(existingContactEntry));
                                            if (!deleteResponse.Success)
                                            {
                                                contactStore.AddContacts(contactsToAdd);
                                                return deleteResponse;
                                            }
                                        }
                                    }
                                    // The rule is the same as for the Exchange branch: a failed
                                    // non-folder delete writes the queued new contacts, then
                                    // returns the provider's Response.
                                    if (isOffice365Enable)
                                    {
                                        log.Info("Office 365 Contact Deleting ...");
                                        if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                        {
                                            GlobalData.Office365Provider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, existingContactEntry.Name, GetContact(existingContactEntry), "Delete");
                                        }
                                        else
                                        {
                                            Response deleteResponse = GlobalData.Office365Provider.DeleteContact(GetContact(existingContactEntry));
                                            if (!deleteResponse.Success)
                                            {
                                                contactStore.AddContacts(contactsToAdd);
                                                return deleteResponse;
                                            }
                                        }
                                    }
                                    if (isOutLookEnable)
                                    {
                                        log.Info("Outlook Contact Deleting ...");
                                        if (OutlookExchangeCredential.FolderCategory == "Contact Folder")
                                        {
                                            GlobalData.OutLookProvider.ContactsFolderMembersOperations(OutlookExchangeCredential.FolderName, existingContactEntry.Name, GetContact(existingContactEntry), "Delete");
                                        }
                                        else
                                        {
                                            // Outside a contact folder, the Outlook delete is
                                            // keyed by the stored contact's name alone.
                                            GlobalData.OutLookProvider.DeleteOutlookContacts(ref contactId_ID_column, OutlookExchangeCredential, existingContactEntry.Name);
                                        }
                                    }
                                    // Runs only when no remote delete returned early, so each
                                    // stored contact is removed locally after every enabled remote
                                    // provider has been asked to delete it.
                                    contactStore.DeleteContact(existingContactEntry);
                                    // Dropping the entry from the lookup list means a second
                                    // Deleted row with the same values cannot match it again. It
                                    // finds another duplicate or none.
                                    existingContacts.Remove(existingContactEntry);
                                }
                                break;

                            case DataRowState.Modified:
                                // A Modified row whose original values match no stored contact is
                                // logged and skipped, with no local or remote update.
                                if (existingContactEntry == null)
                                {
                                    log.Warn("Contact not found in contact store, skipping update");
                                }
                                else
                                {
                                    // The match used the Original values, so the Current values
                                    // are read now to become the new contents of the stored
                                    // contact.
                                    name = dataRow["Name", DataRowVersion.Current].ToString();
                                    company = dataRow["Company", DataRowVersion.Current].ToString();
                                    faxNumber = dataRow["Fax Number", DataRowVersion.Current].ToString();
                                    // These checks use != (ordinal, case-sensitive), while the
                                    // lookup ignored case, so a change from "acme" to "Acme" is
                                    // still written.
                                    if (existingContactEntry.Name != name)
                                    {
                                        log.InfoFormat("Contact name modified from: {0} to {1}", existingContactEntry.Name, name);
                                        existingContactEntry.Name = name;
                                    }
                                    if (existingContactEntry.Company != company)
                                    {
                                        log.InfoFormat("Contact company modified from: {0} to {1}", existingContactEntry.Company, company);
                                        existingContactEntry.Company = company;
                                    }
                                    if (existingContactEntry.FaxNumber != faxNumber)
                                    {
                                        log.InfoFormat("Contact fax number modified from: {0} to {1}", existingContactEntry.FaxNumber, faxNumber);
                                        existingContactEntry.FaxNumber = faxNumber;
                                    }
                                    // The stored contact is saved only when its IsDirty flag is
                                    // set. The save happens before the remote calls and outside
                                    // their try, so a remote failure does not undo it.
                                    if (existingContactEntry.IsDirty)
                                    {
                                        log.InfoFormat("Saving changes to contactId: {0}", existingContactEntry.ContactId);
                                        contactStore.SaveContact(existingContactEntry);
                                    }
                                    // Failures from any remote update are collected rather than
                                    // thrown, so the remaining rows are still processed.
                                    try
                                    {
                                        if (isExchangeEnable)
                                        {
                                            log.Info("Exchange Contact Updating ...");
                                            if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                            {
                                                GlobalData.ExchangeProvider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, dataRow["Name", DataRowVersion.Original].ToString(), GetContact(existingContactEntry), "Update");
                                            }
                                            else
                                            {
                                                // By now the stored contact holds the current
                                                // values. The original name and fax from the row are
                                                // passed separately so the provider has the pre-edit
                                                // values.
                                                GlobalData.ExchangeProvider.UpdateContact(GetContact(existingContactEntry),
                                                    dataRow["Name", DataRowVersion.Original].ToString(),
                                                    dataRow["Fax Number", DataRowVersion.Original].ToString());
                                            }
                                        }
                                        if (isOffice365Enable)
                                        {
                                            log.Info("Office 365 Contact Updating ...");
                                            if (OutlookExchangeCredential.FolderCategory == "Private Contact Folder")
                                            {
                                                GlobalData.Office365Provider.PrivateFoldersContacts(OutlookExchangeCredential.FolderName, dataRow["Name", DataRowVersion.Original].ToString(), GetContact(existingContactEntry), "Update");
                                            }
                                            else
                                            {
                                                GlobalData.Office365Provider.UpdateContact(GetContact(existingContactEntry),
                                                    dataRow["Name", DataRowVersion.Original].ToString(),
                                                    dataRow["Fax Number", DataRowVersion.Original].ToString());
                                            }
                                        }
                                        if (isOutLookEnable)
                                        {
                                            log.Info("Outlook Contact Updating ...");
                                            if (OutlookExchangeCredential.FolderCategory == "Contact Folder")
                                            {
                                                GlobalData.OutLookProvider.ContactsFolderMembersOperations(OutlookExchangeCredential.FolderName, dataRow["Name", DataRowVersion.Original].ToString(), GetContact(existingContactEntry), "Update");
                                            }
                                            else
                                            {
                                                GlobalData.OutLookProvider.UpdateOutlookContacts(ref contactId_ID_column, OutlookExchangeCredential, GetContact(existingContactEntry), dataRow["Name", DataRowVersion.Original].ToString());
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Counts a failed remote update; the local save above it
                                        // has already happened.
                                        idxRowNumber++;
                                        sbRowsWithOriginalValuesNotFound.AppendLine(ex.Message ?? "");
                                    }

                                }
                                break;

                            default:
                                break;
                      
                    }

                }

                // New contacts are written in one batch after the loop, while remote creates
                // happen row by row inside it. A return from a failed remote delete writes the
                // contacts collected so far first.
                if (contactsToAdd.Count > 0)
                {
                    log.InfoFormat("Adding {0} contacts to contact store", contactsToAdd.Count);
                    contactStore.AddContacts(contactsToAdd);
                }

                // This check follows the batch add, so new contacts are stored even when some
                // updates failed. The thrown summary is caught by the outer catch.
                if (sbRowsWithOriginalValuesNotFound.Length > 0)
                {
                    sbRowsWithOriginalValuesNotFound.Insert(0, string.Format("Update failed as {0} contact(s) were not found.{1}Please refresh the contact list and try again.{2}Missing contact(s) (original value){3}", idxRowNumber, Environment.NewLine, Environment.NewLine, Environment.NewLine));
                    throw new CannotModifyContactException(sbRowsWithOriginalValuesNotFound.ToString() ?? "");
                }

                status.Success = true;
                return status;

            }
            catch (Exception ex)
            {
                // Every exception is converted into an unsuccessful Response, so callers must
                // check Success; this method never throws.
                log.Error("SaveContactStoreDataTable Error :", ex);
                status.Message = ex.Message;
                status.Success = false;
                return status;
            }
        }

        /// <summary>
        /// Adds a single contact to a store unless one with the same name, company and fax already
        /// exists. It returns "Exist" when one does and "Added" after storing the new one.
        /// </summary>
        public static string GetContactStoreDataTable(string name, string company, string faxNumber, string addressBookName)
        {
            string retVal = "";
            IContactStore contactStore = null;
            // A null book name falls back to GlobalData.DefaultAddressBookName; any other value,
            // including "", is used as given.
            if (addressBookName == null)
            {
                contactStore = GetContactStoreProvider(GlobalData.DefaultAddressBookName).Get(GlobalData.DefaultAddressBookName);
            }
            else
            {
                contactStore = GetContactStoreProvider(addressBookName).Get(addressBookName);
            }

            var existingContacts = contactStore.ListContacts();
            RemoveNullValue(existingContacts);
            var contactsToAdd = new List<ContactStoreProvider.Contact>();
            // The same case-insensitive three-field match as the save method. A null argument
            // never matches, because string.Equals returns false for a null value, so the contact
            // is added.
            var existingContactEntry = existingContacts.FirstOrDefault(c => c.Company.Equals(company, StringComparison.InvariantCultureIgnoreCase) &&
                            c.FaxNumber.Equals(faxNumber, StringComparison.InvariantCultureIgnoreCase) &&
                            c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            if (existingContactEntry != null)
            {
                // An existing match returns before anything is written.
                retVal = "Exist";
                log.InfoFormat("Address book entry already exists, skipping request");
                return retVal;
            }
            else
            {
                log.InfoFormat("Adding contact name: {0}, company: {1}, fax number: {2}", name, company, faxNumber);
                // No ContactId is set on the new contact.
                contactsToAdd.Add(new ContactStoreProvider.Contact
                {
                    Name = name,
                    FaxNumber = faxNumber,
                    Company = company
                });
            }
            //ADD NEW CONTACT
            if (contactsToAdd.Count > 0)
            {
                // The list always holds the one contact built above when this point is reached, so
                // the result here is "Added".
                retVal = "Added";
                log.InfoFormat("Adding {0} contacts to contact store", contactsToAdd.Count);
                contactStore.AddContacts(contactsToAdd);
            }

            return retVal;
        }


        /// <summary>De-serialize contact store definition file</summary>
        /// <param name="filePathContactStore">location of contact store file to read</param>
        /// <returns>In memory instance of contact store</returns>
        public static LocalContactStore DeserializeContactStore(string filePathContactStore)
        {
            // A missing file is reported on the console and raised as FileNotFoundException. An
            // existing file is opened read-only with FileShare.ReadWrite, so it can be read while
            // another handle has it open for writing.
            if (!System.IO.File.Exists(filePathContactStore))
            {
                Console.WriteLine("Unable to locate contact store file: {0}", filePathContactStore);
                throw new System.IO.FileNotFoundException("Unable to locate contact store file", filePathContactStore);
            };

            // Construct an instance of the XmlSerializer with the type
            // of object that is being deserialized.
            System.Xml.Serialization.XmlSerializer serializer =
                new System.Xml.Serialization.XmlSerializer(typeof(ContactStoreProvider.LocalContactStore));

            // To read the file, create a FileStream.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(File.Open(filePathContactStore, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
          

                // Call the Deserialize method and cast to the object type.
                ContactStoreProvider.LocalContactStore contactStore = serializer.Deserialize(reader) as LocalContactStore;
                // Remembering the source folder lets the store be written back in place later.
                contactStore.SetLocation(Path.GetDirectoryName(filePathContactStore));//store the folder it was deseriliazed from, so its easier for us to update it in place later
                // Deserialize reads the whole document inside the using block, so the stream is
                // closed when the store is returned.
                return contactStore;
            }
        }

        /// <summary>De-serialize contacts from file</summary>
        /// <param name="fileContacts">location of file to read</param>
        /// <returns>List of contacts</returns>
        public static List<ContactStoreProvider.Contact> DeserializeContacts(string fileContacts)
        {
            // A missing contacts file is not an error. An empty list is returned and nothing is
            // written to disk here.
            if (!System.IO.File.Exists(fileContacts))
            {
               // Only logs; no file is created by this method.
               log.InfoFormat("Contacts file does not yet exist, creating {0}", fileContacts);
                return new List<ContactStoreProvider.Contact>();
            }

            // Construct an instance of the XmlSerializer with the type
            // of object that is being deserialized.
            System.Xml.Serialization.XmlSerializer serializer =
                new System.Xml.Serialization.XmlSerializer(typeof(ContactStoreProvider.Contacts));

            // To read the file, create a FileStream.
            using (System.IO.StreamReader reader = new System.IO.StreamReader(System.IO.File.Open(fileContacts, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)))
            {
             
                // Call the Deserialize method and cast to the object type.
                var contactsFile = (serializer.Deserialize(reader) as ContactStoreProvider.Contacts);
                // Contacts come back sorted by Name with the default string comparer, not in file
                // order.
                var contactsOrdered = contactsFile.ContactList.OrderBy(c => c.Name).ToList();
                foreach (var contact in contactsOrdered)
                {
                    // The flag is cleared on every returned contact, after sorting, so an IsDirty
                    // check made later sees only changes made after loading.
                    contact.IsDirty = false; //by default, contacts deserizlied from file are not dirty
                }
                return contactsOrdered;
            }
        }

        /// <summary>Rename the existing folder name for address book</summary>
        /// <param name="addressBookName"></param>
        /// <param name="selectedAddressBookName"></param>
        public static void RenameAddressBook(string addressBookName, string selectedAddressBookName)
        {
            // Equal names, compared case-sensitively, make this a no-op, and so does a missing
            // source folder.
            if (addressBookName != selectedAddressBookName)
            {
                // Both folders sit in the same fixed subfolder of the user's roaming application
                // data. selectedAddressBookName is the current folder and addressBookName the new
                // one.
                string filePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Print2Fax\AddressBook\" + selectedAddressBookName;
                string filePathNew = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Print2Fax\AddressBook\" + addressBookName;
                if (System.IO.Directory.Exists(filePath))
                {
                    // The XML is rewritten before the move because its path is built from the old
                    // folder, which no longer exists after the move. Directory.Move throws
                    // IOException if a folder with the new name already exists.
                    ReplaceXMLAttributeValueByIndex(filePath, addressBookName);
                    System.IO.Directory.Move(filePath, filePathNew);
                }
            }
        }

        /// <summary>Rename the existing folder name for address book located on a remote shared file system</summary>
        /// <param name="addressBookName"></param>
        /// <param name="selectedAddressBookName"></param>
        public static void RenameRemoteAddressBook(string addressBookName, string selectedAddressBookName, string remotePath)
        {
            // Two folders are renamed: the store folder under remotePath and the matching alias
            // folder in roaming application data. Each is handled only if it exists.
            if (addressBookName != selectedAddressBookName)
            {
                //first rename the folder name underlying remote path indicated by RemoteLocationMap.xml
                string filePath = remotePath + @"\" + selectedAddressBookName;
                // The new remote folder path is also what the alias folder's map will point to
                // after the second rename.
                string filePathNew = remotePath + @"\" + addressBookName;
                if (System.IO.Directory.Exists(filePath))
                {
                    // As with local books, the store's Name element is updated inside the old
                    // folder before the folder is moved.
                    ReplaceXMLAttributeValueByIndex(filePath, addressBookName);
                    System.IO.Directory.Move(filePath, filePathNew);
                }

                //rename the folder holding the alias for this remote contact store in the roaming application data folder
                filePath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Print2Fax\AddressBook\" + selectedAddressBookName;
                // The alias folder keeps the same name as the remote store, so it is renamed the
                // same way.
                filePathNew = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Print2Fax\AddressBook\" + addressBookName;
                if (System.IO.Directory.Exists(filePath))
                {
                    // The alias's map file is pointed at the new remote folder before the alias
                    // folder itself moves.
                    ReplaceXMLAttributeValueForRemotePath(filePath, remotePath + @"\" + addressBookName);
                    System.IO.Directory.Move(filePath, filePathNew);
                }
            }
        }


        /// <summary>Replace the contact store name in the contact store file</summary>
        /// <param name="filePath"></param>
        /// <param name="valueToAdd"></param>
        public static void ReplaceXMLAttributeValueByIndex(string filePath, string valueToAdd)
        {


            //read the local contact store
            // Load the XML document

            //first find the xml filePath..
            string localStoreFilePath = filePath + @"\ContactStore.XML";

            //set the file to be non-read-only for us to edit it
            var contactStoreFileInfo = new System.IO.FileInfo(localStoreFilePath) { IsReadOnly = false };
            // Setting IsReadOnly to false clears the file's read-only attribute so the Save below
            // can overwrite it. Refresh reloads the cached file information afterwards.
            contactStoreFileInfo.Refresh();

            XmlDocument doc = new XmlDocument();
            // Load is outside the try, so a missing file or malformed XML throws to the caller
            // instead of showing a message box.
            doc.Load(localStoreFilePath);

            // updating a node using XPath
            try
            {
              
                    // Replaces the text of the first child of the root's Name element. If the
                    // element or its text node is missing, the NullReferenceException is caught
                    // below.
                    doc.SelectSingleNode("/" + "LocalContactStore" + "/" + "Name").FirstChild.Value = valueToAdd;
            }
            catch (Exception ex)
            {
                // After the message box the method goes on to save, so a failed edit rewrites the
                // file with its content unchanged.
                MessageBox.Show(ex.Message.ToString());
            }

            // save the updated XML document
            doc.Save(localStoreFilePath);

        }

        /// <summary>Replace the contact store location in the remote location map file</summary>
        /// <param name="filePath"></param>
        /// <param name="valueToAdd"></param>
        public static void ReplaceXMLAttributeValueForRemotePath(string filePath, string valueToAdd)
        {
         
            //read the remote location map
            // Load the XML document

            //first find the xml filePath..
            string localStoreFilePath = filePath + @"\RemoteLocationMap.xml";

            // Unlike the store file, this file's read-only attribute is not cleared before loading
            // and saving.
            XmlDocument doc = new XmlDocument();
            doc.Load(localStoreFilePath);

            // updating a node using XPath

            try
            {
              
                    // Replaces the first child's text under ContactStoreLocation with the full new
                    // remote folder path.
                    doc.SelectSingleNode("/" + "RemoteLocationMap" + "/" + "ContactStoreLocation").FirstChild.Value = valueToAdd;
            }
            catch (Exception ex)
            {
                // As with the store file, the error is shown in a message box and the unchanged
                // document is still saved.
                MessageBox.Show(ex.Message.ToString());
            }

            // save the updated XML document
            doc.Save(localStoreFilePath);

        }
    }
}
