/*
 * Reads and changes Outlook address data through COM interop: contacts in the default Contacts
 * folder and its subfolders, contacts in a named mailbox, contact groups, shared contact folders,
 * Exchange group memberships and the Global Address List. Results are mapped to Contact,
 * AddressBookFolder and Mailbox objects. An instance keeps one Outlook Application, made on first
 * use or passed to the constructor, and reuses it for all later calls. Most methods catch errors,
 * log them, report them through a ref logMessage, and return an empty or partly filled list. They
 * release the COM objects they fetched in finally blocks. Add, update and delete use the default
 * Contacts folder only when IsDefaultAccount is set; UpdateDefaultMailbox sets that flag for
 * credentials that have no mailbox name.
 */
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using P2FModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Exception = System.Exception;
using Folder = Microsoft.Office.Interop.Outlook.Folder;


namespace DorroVo
{
    /// <summary>
    /// Calls on one instance share its state. The Application that the first call creates, and the
    /// mapi field, carry over to later calls.
    /// </summary>
    public class OutLookContactProvider
    {
        /// <summary>
        /// One logger for every instance, named after this type. Both progress (Info) and caught
        /// exceptions (Error) go to it.
        /// </summary>
        private static readonly ILog log =
           LogManager.GetLogger(typeof(OutLookContactProvider));

        /// <summary>
        /// Namespace shared by many methods. The methods shown read it only after fetching it again
        /// from GetNamespace("MAPI") in the same call. Many of them hand it to ReleaseComObject in
        /// their finally block, which lowers the runtime wrapper's reference count.
        /// </summary>
        private NameSpace mapi;
        /// <summary>
        /// Outlook Application used by every call. It stays null until a constructor sets it or a
        /// method creates one when it finds the field null.
        /// </summary>
        private Application outLook;
        /// <summary>
        /// Counts contact subfolders within one GetOutlookContactFolder call, which resets it.
        /// </summary>
        private int iFolderCountMin;
        /// <summary>
        /// GetOutlookContactFolder adds a subfolder to its result only after this many subfolders
        /// have been counted, so the first seven are never listed.
        /// </summary>
        private const int iFolderCountMax = 7;
        /// <summary>
        /// Leaves outLook null, so the first method that needs Outlook starts its own Application.
        /// </summary>
        public OutLookContactProvider()
        {

        }

        /// <summary>
        /// Reuses an Application the caller already holds. Passing null acts like the parameterless
        /// constructor, because each method checks the field for null before use.
        /// </summary>
        public OutLookContactProvider(Application app)
        {
            outLook = app;
        }

        /// <summary>
        /// Copies every non-null Global Address List entry into a Contact, filling only Name, ID
        /// and Address. There is no try block here, so COM errors go to the caller. No mailbox
        /// choice is made: the list comes from the session's Global Address List.
        /// </summary>
        public List<Contact> GetContacts()
        {
            var contacts = new List<Contact>();

            // Lazy start: the first call on an instance that finds outLook null creates the
            // Application, and later calls reuse it.
            if (outLook == null)
            {
                outLook = new Application();
            }

            mapi = outLook.GetNamespace("MAPI");
            AddressList globalAddressList = mapi.Session.GetGlobalAddressList();

            // Skips the loop when no Global Address List is returned, so the result is an empty
            // list rather than an exception.
            if (globalAddressList != null)
            {
                foreach (AddressEntry addressEntry in globalAddressList.AddressEntries)
                {
                    if (addressEntry != null)
                    {
                        contacts.Add(new Contact
                        {
                            Name = addressEntry.Name,
                            ID = addressEntry.ID,
                            Address = addressEntry.Address
                        });
                    }
                }
            }

            return contacts;
        }

        /// <summary>
        /// Get mailbox contacts
        /// </summary>
        /// <returns></returns>
        public List<Contact> GetMailboxContacts(ref string logMessage, string mailboxName)
        {
            // Reads the contacts of one named mailbox. It finds the top-level store folder named
            // mailboxName, then that folder's child named "Contacts" that holds contact items. If
            // either is missing, it returns an empty list and leaves logMessage unchanged.
            var contacts = new List<Contact>();

            MAPIFolder accountFolder = null;
            MAPIFolder contactsFolder = null;
            Items folderitems = null;

            try
            {
                log.InfoFormat("Attempting to get the contacts.");

                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                // The store's top-level folder carries the mailbox display name. The == match is
                // exact and case-sensitive, so "sales" does not find "Sales". When several stores
                // share a name, the first one enumerated wins.
                accountFolder = mapi.Session.Folders.Cast<MAPIFolder>()
                    .FirstOrDefault(folder => folder.Name == mailboxName);

                if (accountFolder != null)
                {
                    log.InfoFormat("Getting the contacts folder");
                    // Both tests must pass. A folder named "Contacts" that holds other item types
                    // is skipped, and so is a contacts folder with another name.
                    contactsFolder = accountFolder.Folders.Cast<MAPIFolder>()
                        .FirstOrDefault(folder => folder.DefaultItemType == OlItemType.olContactItem &&
                                                  folder.Name == "Contacts");

                    if (contactsFolder != null)
                    {
                        log.InfoFormat("Getting the contacts from contact folder");
                        // Restrict keeps only items whose message class equals "IPM.Contact".
                        // Contact groups and other item kinds are left out of the loop below,
                        // which casts every item to ContactItem.
                        string filter =
                            "[MessageClass] = \"IPM.Contact\"";
                        folderitems = contactsFolder.Items.Restrict(filter);

                        if (folderitems != null)
                        {
                            log.InfoFormat("Iterating the contacts");
                            foreach (ContactItem chkContact in folderitems)
                            {
                                // Address is not set here. Only name, entry ID, company and
                                // business fax are copied from each contact item.
                                var contact = new Contact
                                {
                                    Name = chkContact.FullName,
                                    ID = chkContact.EntryID,
                                    Company = chkContact.CompanyName,
                                    Fax = chkContact.BusinessFaxNumber
                                };

                                contacts.Add(contact);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The list built so far is still returned after an error. For example, if the
                // third contact throws, the caller gets two contacts plus this message.
                logMessage = "Error:" + e.Message;
                log.ErrorFormat("Error while getting mailbox contacts : {0}", e);
            }
            finally
            {
                // The finally block runs on success and on failure. The null checks skip objects
                // that were never fetched because the error came earlier.
                if (folderitems != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folderitems);
                }
                if (accountFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(accountFolder);
                }
                if (contactsFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contactsFolder);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }

            return contacts;
        }

        /// <summary>
        /// Get private contacts
        /// </summary>
        /// <returns></returns>
        public List<Contact> GetPrivateContacts(ref string logMessage)
        {
            // Reads the profile's default Contacts folder, with no mailbox choice. Unlike
            // GetMailboxContacts, ID is not filled from the entry ID, so these contacts cannot be
            // found again by ID.
            var contacts = new List<Contact>();
            Items restrictedItems = null;
            MAPIFolder folder = null;

            if (outLook == null)
            {
                outLook = new Application();
            }

            try
            {
                // GetDefaultFolder resolves against the default store of the current profile, so
                // secondary mailboxes are never read here.
                folder =
                outLook.Session.GetDefaultFolder(
                   OlDefaultFolders.olFolderContacts);

                string filter =
                    "[MessageClass] = \"IPM.Contact\"";
                // Same message-class filter as GetMailboxContacts, so each item reaching the
                // ContactItem cast in the loop is a plain contact.
                restrictedItems = folder.Items.Restrict(filter);

                foreach (ContactItem chkContact in restrictedItems)
                {
                    var contact = new Contact
                    {
                        Name = chkContact.FullName,
                        ID = "",
                        Company = chkContact.CompanyName,
                        Fax = chkContact.BusinessFaxNumber
                    };

                    contacts.Add(contact);
                }
            }

            catch (Exception e)
            {
                logMessage = "Contacts not found in Contact Folder : Error:" + e.Message;
                logMessage = "Error:" + e.Message;
                // Contacts read before the error are still returned, because the list is returned
                // after finally.
                log.ErrorFormat("Error while finding contacts in Contact Folder : {0}", e);
            }
            finally
            {
                if (restrictedItems != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(restrictedItems);
                }

                if (folder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
            }
            return contacts;
        }

        /// <summary>
        /// Renames and edits the first contact whose full name equals oldContactName. The search
        /// runs in the default Contacts folder or in the Contacts folder of the named mailbox. A
        /// missing mailbox, folder or contact leaves everything unchanged and sets no message. A
        /// null credential or name throws inside the try and is reported through logMessage.
        /// </summary>
        public void UpdateOutlookContacts(ref string logMessage,
            OutlookExchangeCredential outlookExchangeCredential, Contact updatedContact, string oldContactName)
        {
            MAPIFolder myFolder = null;
            MAPIFolder accountFolder = null;
            ContactItem chkContact = null;

            try
            {
                log.InfoFormat("Attempting to add the contact.");

                if (outLook == null)
                {
                    outLook = new Application();
                }

                // IsDefaultAccount picks the folder. UpdateDefaultMailbox sets it for credentials
                // that were given no mailbox name.
                if (outlookExchangeCredential.IsDefaultAccount)
                {
                    log.InfoFormat("Updating the contact in the default account.");
                    myFolder = outLook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);

                    if (myFolder != null)
                    {
                        log.InfoFormat("Getting the contact");
                        // Find returns the first item whose FullName equals the old name. The name
                        // is placed inside single quotes in the filter text, its own quotes doubled.
                        string oldContactItem =
                            string.Format("[FullName] = '{0}'", oldContactName.Replace("'", "''"));
                        // The direct cast throws InvalidCastException if the first match is not a
                        // ContactItem. The catch then reports it, unlike the mailbox branch, which
                        // uses as and skips silently.
                        chkContact = (ContactItem)myFolder.Items.Find((oldContactItem));

                        if (chkContact != null)
                        {
                            // Only these three fields are overwritten, and every other property of
                            // the item stays as it was. Save writes the change back to the store.
                            chkContact.FullName = updatedContact.Name;
                            chkContact.CompanyName = updatedContact.Company;
                            chkContact.BusinessFaxNumber = updatedContact.Fax;
                            chkContact.Save();

                            log.InfoFormat("Contact updated successfully.");
                        }
                    }
                }
                else
                {
                    log.InfoFormat("Updating the contact from the mailbox {0}", outlookExchangeCredential.MailboxName);
                    mapi = outLook.GetNamespace("MAPI");

                    // Same two-step lookup as GetMailboxContacts: the store folder by exact
                    // display name, then its contact-type child named "Contacts".
                    myFolder = mapi.Session.Folders.Cast<MAPIFolder>()
                        .FirstOrDefault(folder => folder.Name == outlookExchangeCredential.MailboxName);

                    if (myFolder != null)
                    {
                        log.InfoFormat("Getting the contacts folder");
                        accountFolder = myFolder.Folders.Cast<MAPIFolder>()
                           .FirstOrDefault(folder => folder.DefaultItemType == OlItemType.olContactItem &&
                                                     folder.Name == "Contacts");
                        if (accountFolder != null)
                        {
                            log.InfoFormat("Getting the contact");
                            // Same quote doubling as the default branch. With as, a first match
                            // that is not a contact gives null, so nothing is saved and no message
                            // is set.
                            chkContact = accountFolder.Items.Find($"[FullName]='{oldContactName.Replace("'", "''")}'") as ContactItem;

                            if (chkContact != null)
                            {
                                chkContact.FullName = updatedContact.Name;
                                chkContact.CompanyName = updatedContact.Company;
                                chkContact.BusinessFaxNumber = updatedContact.Fax;
                                chkContact.Save();

                                log.InfoFormat("Contact updated successfully.");
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The leading space is part of the message text the caller receives.
                logMessage = " Error:" + e.Message;
                log.ErrorFormat("Update Failed : {0}", e);
            }
            finally
            {
                // The contact is released before the folders that gave it out, and mapi is
                // released last.
                if (chkContact != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(chkContact);
                }

                if (myFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myFolder);
                }

                if (accountFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(accountFolder);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// Works on a subfolder of the default Contacts folder. operationType selects the
        /// action: "Create" adds a new contact, while "Update" and "Delete" act on the first
        /// contact whose full name equals contactNameFolder. Any other value does nothing. Errors
        /// are only logged.
        /// </summary>
        public void ContactsFolderMembersOperations(string contactFolderName, string contactNameFolder,
            Contact contactMember, string operationType)
        {
            ContactItem contacts = null;
            Folder myfolder = null;
            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                log.InfoFormat("Initiating the {0} operation in the contact folder", operationType);
                // Takes the subfolder of the default Contacts folder by name through the Folders
                // indexer. If that yields nothing usable as a Folder, the next use of myfolder
                // throws into the catch, which only logs.
                myfolder = (outLook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts)).Folders[contactFolderName] as Folder;

                if (operationType == "Create")
                {
                    log.InfoFormat("Creating the contact");
                    // The new item's message class is the base contact class plus the folder name.
                    // For a folder named "Suppliers" it becomes "IPM.Contact.Suppliers". Items of
                    // such a class do not equal "IPM.Contact", so the Restrict filter used by
                    // GetMailboxContacts and GetPrivateContacts passes over them.
                    string acntItem = "IPM.Contact." + contactFolderName;

                    // If Add returns something that is not a ContactItem, contacts is null and the
                    // next line throws into the catch.
                    contacts = myfolder.Items.Add(acntItem) as ContactItem;
                    contacts.FullName = contactMember.Name;
                    contacts.CompanyName = contactMember.Company;
                    contacts.BusinessFaxNumber = contactMember.Fax;
                    contacts.Save();
                }
                else
                {
                    log.InfoFormat("Iterating the contacts.");
                    // Items are compared by exact, case-sensitive full name. The loop stops at the
                    // first match whatever the operation, so later contacts with the same name are
                    // left alone.
                    foreach (ContactItem contact in myfolder.Items)
                    {
                        if (contact.FullName == contactNameFolder)
                        {
                            if (operationType == "Update" || operationType == "Delete")
                            {
                                if (operationType == "Delete")
                                {
                                    // The loop breaks right after deleting, so enumeration never
                                    // continues over the changed collection.
                                    contact.Delete();
                                }

                                if (operationType == "Update")
                                {
                                    contact.FullName = contactMember.Name;
                                    contact.CompanyName = contactMember.Company;
                                    contact.BusinessFaxNumber = contactMember.Fax;

                                    contact.Save();
                                }
                            }
                            break;
                        }
                    }
                }
            }

            catch (Exception e)
            {
                log.ErrorFormat("Error on Folder members operations : {0}", e);
            }
            finally
            {
                // contacts is only set in the Create branch. Items visited by the foreach in the
                // other branches are not released here.
                if (contacts != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contacts);
                if (myfolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myfolder);
                }
            }

        }

        /// <summary>
        /// Works on a contact group, a DistListItem named groupFolderName in the default Contacts
        /// folder. Create adds contactMember by name, Delete removes the member named
        /// groupContactMemberName, and Update swaps that member for contactMember. There is no try
        /// block, so any COM error reaches the caller. Other operation values only find the group
        /// and stop.
        /// </summary>
        public void GroupContactsMembersOperations(string groupFolderName, string groupContactMemberName,
            Contact contactMember, string operationType)
        {
            if (outLook == null)
            {
                outLook = new Application();
            }

            mapi = outLook.GetNamespace("MAPI");

            // OfType skips every item that is not a contact group. Only the first group whose
            // DLName matches exactly is used, because of the break at the end of the if.
            foreach (DistListItem contacts in mapi.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items.OfType<DistListItem>())
            {
                if (groupFolderName == contacts.DLName)
                {
                    if (operationType == "Update" || operationType == "Delete")
                    {
                        // Group members are numbered from 1 to MemberCount, so the loop runs
                        // 1..MemberCount inclusive.
                        for (int i = 1; i <= contacts.MemberCount; i++)
                        {
                            Recipient member = contacts.GetMember(i);
                            if (member.Name == groupContactMemberName)
                            {
                                if (operationType == "Delete")
                                {
                                    // The removal is saved at once, so a later error cannot lose
                                    // it.
                                    contacts.RemoveMember(member);
                                    contacts.Save();
                                }

                                if (operationType == "Update")
                                {
                                    // Update removes the old member and saves, then resolves
                                    // contactMember.Name as a new recipient, adds it and saves
                                    // again. If the add fails, the old member stays removed.
                                    contacts.RemoveMember(member);
                                    contacts.Save();
                                    Recipient recipient = mapi.Session.CreateRecipient(contactMember.Name);
                                    recipient.Resolve();
                                    contacts.AddMember(recipient);
                                    contacts.Save();

                                }
                                // Stops after the first matching member. Removing a member shifts
                                // the members after it down one place, so reading on with the same
                                // index would skip one.
                                break;
                            }
                        }
                    }
                    else if (operationType == "Create")
                    {
                        // Adds the recipient without checking whether the group already holds that
                        // name, so calling Create twice can list the same person twice.
                        Recipient recipient = mapi.Session.CreateRecipient(contactMember.Name);
                        recipient.Resolve();
                        contacts.AddMember(recipient);
                        contacts.Save();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// To initialize the outlook application
        /// </summary>
        /// <returns></returns>
        private object InitializeOutlookApp()
        {
            // Starts a fresh Outlook. It first ends each running Outlook process that has no main
            // window, then waits and creates a new Application. Returns null if any step throws.
            // Callers cast the result to Application, so a null makes their next call on outLook
            // throw into their own catch.
            object outlookApplication = null;

            try
            {
                // GetProcessesByName takes the process name without ".exe". A MainWindowHandle of
                // zero means the process shows no main window, so Outlook instances with an open
                // window are left running.
                foreach (Process process in Process.GetProcessesByName("Outlook"))
                {
                    if (process.MainWindowHandle == IntPtr.Zero)
                    {
                        process.Kill();
                    }
                }
                // Process.Kill returns before the process has fully exited. The one-second pause
                // gives the killed instances time to go before a new Application is requested.
                Thread.Sleep(1000);
                outlookApplication = new Application();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while setting outlook app : {0}", e);
            }

            return outlookApplication;
        }

        /// <summary>
        /// To update the default mailbox name
        /// </summary>
        /// <param name="outlookExchangeCredentials"></param>
        public void UpdateDefaultMailbox(List<OutlookExchangeCredential> outlookExchangeCredentials)
        {
            // Fills in credentials that lack a mailbox name. Each one with a null or empty
            // MailboxName gets the default store's display name and is flagged as the default
            // account. Others are left as they are. The objects in the caller's list are changed
            // in place, and nothing is returned.
            try
            {
                // A null or empty list returns at once. It never starts Outlook, and the finally
                // block releases nothing new.
                if (outlookExchangeCredentials == null || outlookExchangeCredentials.Count == 0 )
                {
                    return;
                }

                log.InfoFormat("Attempting to update the default mailbox.");

                if (outLook == null)
                {
                    // Unlike most methods, this one starts Outlook through InitializeOutlookApp,
                    // which may first end hidden Outlook processes.
                    outLook = (Application)InitializeOutlookApp();
                }

                mapi = outLook.GetNamespace("MAPI");

                foreach (var credential in outlookExchangeCredentials)
                {
                    if (string.IsNullOrEmpty(credential.MailboxName))
                    {
                        // Every unnamed credential gets the same default store name. For example,
                        // ["", "Sales"] becomes [default store name with IsDefaultAccount true,
                        // "Sales" unchanged]. A null entry throws here, after earlier entries have
                        // already been changed.
                        credential.MailboxName = mapi.DefaultStore.DisplayName;
                        credential.IsDefaultAccount = true;
                    }
                }
                log.InfoFormat("Updated successfully.");
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while updating default mailbox : {0}", e);
            }
            finally
            {
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// To add outlook contacts
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="outlookExchangeCredential"></param>
        /// <param name="newContact"></param>
        public void AddOutlookContacts(ref string logMessage, OutlookExchangeCredential outlookExchangeCredential,
           Contact newContact)
        {
            // Creates a new contact with newContact's name, company and fax. It goes into the
            // default Contacts folder or into the Contacts folder of the named mailbox. If the
            // mailbox or its Contacts folder is not found, nothing is created and logMessage stays
            // unchanged.
            ContactItem contacts = null;
            MAPIFolder myFolder = null;
            MAPIFolder accountFolder = null;

            try
            {
                log.InfoFormat("Attempting to add the contact.");

                if (outLook == null)
                {
                    // Like UpdateDefaultMailbox, this starts Outlook through InitializeOutlookApp.
                    outLook = (Application)InitializeOutlookApp();
                }

                mapi = outLook.GetNamespace("MAPI");

                if (outlookExchangeCredential.IsDefaultAccount)
                {
                    log.InfoFormat("Adding the contact in the default account.");
                    // The as Folder cast gives null for an object of another type, in which case
                    // the if below skips creation without a message.
                    myFolder = mapi.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;

                    if (myFolder != null)
                    {
                        log.InfoFormat("Creating the contact");
                        // The item is created with the base "IPM.Contact" class, so the Restrict
                        // filter in GetMailboxContacts and GetPrivateContacts finds it. A null
                        // from the as cast makes the next line throw into the catch.
                        contacts = myFolder.Items.Add("IPM.Contact") as ContactItem;

                        contacts.FullName = newContact.Name;
                        contacts.CompanyName = newContact.Company;
                        contacts.BusinessFaxNumber = newContact.Fax;
                        contacts.Save();

                        log.InfoFormat("Contact added successfully.");
                    }
                }
                else
                {
                    log.InfoFormat("Adding the contact in the mailbox {0}", outlookExchangeCredential.MailboxName);
                    // Same two-step mailbox lookup as GetMailboxContacts: the store folder by
                    // exact display name, then its child named "Contacts".
                    myFolder = mapi.Session.Folders.Cast<MAPIFolder>()
                        .FirstOrDefault(folder => folder.Name == outlookExchangeCredential.MailboxName);

                    if (myFolder != null)
                    {
                        log.InfoFormat("Getting the contacts folder");
                        accountFolder = myFolder.Folders.Cast<MAPIFolder>()
                            .FirstOrDefault(folder => folder.DefaultItemType == OlItemType.olContactItem &&
                                                      folder.Name == "Contacts");

                        if (accountFolder != null)
                        {
                            log.InfoFormat("Creating the contact");
                            contacts = accountFolder.Items.Add("IPM.Contact") as ContactItem;
                            contacts.FullName = newContact.Name;
                            contacts.CompanyName = newContact.Company;
                            contacts.BusinessFaxNumber = newContact.Fax;
                            contacts.Save();

                            log.InfoFormat("Contact added successfully.");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The message names the Contacts folder whichever branch failed.
                logMessage = "Contact not added in Contact Folder : Error:" + e.Message;
                log.ErrorFormat("Error while adding contact : {0}", e);
            }
            finally
            {
                if (contacts != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contacts);
                }

                if (myFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myFolder);
                }

                if (accountFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(accountFolder);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// To delet outlook contacts
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="outlookExchangeCredential"></param>
        /// <param name="contactFullName"></param>
        public void DeleteOutlookContacts(ref string logMessage, OutlookExchangeCredential outlookExchangeCredential, string contactFullName)
        {
            // Deletes the first contact whose full name equals contactFullName, in the default
            // Contacts folder or in the Contacts folder of the named mailbox. A name with no match
            // deletes nothing and sets no message.
            ContactItem myItems = null;
            MAPIFolder myFolder = null;
            MAPIFolder accountFolder = null;

            try
            {
                log.InfoFormat("Attempting to delete the contact.");

                if (outLook == null)
                {
                    outLook = new Application();
                }

                if (outlookExchangeCredential.IsDefaultAccount)
                {
                    log.InfoFormat("Deleting the contact from the default account.");
                    // The default branch asks GetNamespace for a namespace inline and does not
                    // store it in the mapi field.
                    myFolder = outLook.GetNamespace("MAPI")
                        .GetDefaultFolder(OlDefaultFolders.olFolderContacts);

                    // Single quotes are doubled, so "O'Neil" becomes the filter
                    // [FullName]='O''Neil'. Find returns only the first match. If it is not a
                    // contact, the as cast gives null and nothing is deleted.
                    myItems = myFolder.Items.Find((string.Format("[FullName]='{0}'", contactFullName.Replace("'", "''")))) as ContactItem;

                    if (myItems != null)
                    {
                        myItems.Delete();
                        log.InfoFormat("Contact deleted successfully.");
                    }
                }
                else
                {
                    log.InfoFormat("Deleting the contact from the mailbox {0}", outlookExchangeCredential.MailboxName);
                    mapi = outLook.GetNamespace("MAPI");
                    // Here accountFolder holds the store folder and myFolder its Contacts child,
                    // the reverse of the names in AddOutlookContacts.
                    accountFolder = mapi.Session.Folders.Cast<MAPIFolder>()
                        .FirstOrDefault(folder => folder.Name == outlookExchangeCredential.MailboxName);

                    if (accountFolder != null)
                    {
                        log.InfoFormat("Getting the contacts folder");
                        myFolder = accountFolder.Folders.Cast<MAPIFolder>()
                            .FirstOrDefault(folder => folder.DefaultItemType == OlItemType.olContactItem &&
                                                      folder.Name == "Contacts");

                        if (myFolder != null)
                        {
                            log.InfoFormat("Getting the contact");
                            myItems = myFolder.Items.Find((string.Format("[FullName]='{0}'", contactFullName.Replace("'", "''")))) as ContactItem;

                            if (myItems != null)
                            {
                                myItems.Delete();
                                log.InfoFormat("Contact deleted successfully.");
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The caller sees only the exception message, while the log gets the full
                // exception.
                logMessage = " Error:" + e.Message;
                log.ErrorFormat("Error while deleting contact : {0}", e);
            }
            finally
            {
                if (myItems != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myItems);
                }

                if (accountFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(accountFolder);
                }

                if (myFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myFolder);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// get the shared contacts group
        /// </summary>
        /// <param name="sharedFolder"></param>
        /// <returns></returns>
        public List<AddressBookFolder> GetSharedContactsGroup(string sharedFolder)
        {
            // Lists the folders under one navigation group of the Contacts module, the group whose
            // name equals sharedFolder. Each folder's display name is tagged "Shared Contacts". On
            // error the log gets the exception and the list so far is returned.
            List<AddressBookFolder> contactsGrp = new List<AddressBookFolder>();
            Folder folder = null;
            ContactsModule contactModule = null;
            Explorer explorer = null;
            MAPIFolder myDefaultFolder = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");
                myDefaultFolder = mapi.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox) as Folder;
                // A new Explorer on the Inbox gives access to a navigation pane without needing an
                // open Outlook window. The finally block closes it.
                explorer = outLook.Explorers.Add(myDefaultFolder, OlFolderDisplayMode.olFolderDisplayNormal);

                folder = outLook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;

                // If the module is not a ContactsModule, contactModule is null, the loop throws,
                // and the catch returns whatever was gathered.
                contactModule = explorer.NavigationPane.Modules
                  .GetNavigationModule(OlNavigationModuleType.olModuleContacts) as ContactsModule;

                foreach (NavigationGroup group in contactModule.NavigationGroups)
                {

                    // There is no break, so every group with this exact name adds its folders, one
                    // after another.
                    if (group.Name == sharedFolder)
                    {
                        foreach (NavigationFolder item in group.NavigationFolders)
                        {
                            var addressDetails = new AddressBookFolder
                            {
                                DisplayItem = item.DisplayName,
                                FolderCategories = "Shared Contacts"
                            };
                            contactsGrp.Add(addressDetails);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                log.ErrorFormat("Error while getting shared contacts group : {0}", e);
            }
            finally
            {
                if (contactModule != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contactModule);
                if (folder != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                if (explorer != null)
                {
                    // The explorer is closed before its wrapper is released, so the window opened
                    // at the start does not stay behind.
                    explorer.Close();
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(explorer);
                }
                if (myDefaultFolder != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myDefaultFolder);
                if (mapi != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
            }
            return contactsGrp;
        }

        /// <summary>
        /// To get the distribution list
        /// </summary>
        /// <param name="distributionlistFolder"></param>
        /// <returns></returns>
        public List<AddressBookFolder> GetDistributionList(string distributionlistFolder)
        {
            // Returns the names of the Exchange groups that the current user belongs to, each
            // tagged "All Distributions Lists". Users whose address entry is not of type "EX" get
            // an empty list. The catch below runs the same query once more if the first attempt
            // fails.
            List<AddressBookFolder> contactsGrp = new List<AddressBookFolder>();
            AddressEntry currentUser = null;
            ExchangeUser currentUserAsExchUser = null;
            AddressEntries memberOfList = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");
                currentUser = mapi.Session.CurrentUser.AddressEntry;

                // "EX" is the address type of an Exchange user. Other types skip straight to the
                // empty result.
                if (currentUser.Type == "EX")
                {
                    try
                    {
                        currentUserAsExchUser = currentUser.GetExchangeUser();

                        if (currentUserAsExchUser != null)
                        {
                            // GetMemberOfList returns the groups this user is a direct member of,
                            // as address entries. A null result gives an empty list.
                            memberOfList = currentUserAsExchUser.GetMemberOfList();

                            if (memberOfList != null)
                            {
                                foreach (AddressEntry item in memberOfList)
                                {
                                    var addressDetails = new AddressBookFolder
                                    {
                                        DisplayItem = item.Name,
                                        FolderCategories = "All Distributions Lists"
                                    };
                                    contactsGrp.Add(addressDetails);
                                }
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        // The first failure is logged and the whole query is repeated once.
                        // Entries added before the failure are dropped, so the retry does not add
                        // names that are already there.
                        log.Error("Error while getting distribution list : ", e);
                        contactsGrp.Clear();

                        log.InfoFormat("Trying again");
                        try
                        {
                            currentUserAsExchUser = currentUser.GetExchangeUser();

                            if (currentUserAsExchUser != null)
                            {
                                memberOfList = currentUserAsExchUser.GetMemberOfList();

                                if (memberOfList != null)
                                {
                                    foreach (AddressEntry item in memberOfList)
                                    {
                                        var addressDetails = new AddressBookFolder
                                        {
                                            DisplayItem = item.Name,
                                            FolderCategories = "All Distributions Lists"
                                        };
                                        contactsGrp.Add(addressDetails);
                                    }
                                }
                            }
                        }
                        catch (Exception e1)
                        {
                            log.Error("Error while getting distribution list : ", e1);
                        }
                    }
                }
            }

            catch (Exception e)
            {
                log.ErrorFormat("Error while getting distribution list : {0}", e);
            }
            finally
            {
                // If the query ran twice, these variables hold the objects from the second attempt
                // when they are released.
                if (memberOfList != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(memberOfList);
                }

                if (currentUserAsExchUser != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(currentUserAsExchUser);
                }

                if (currentUser != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(currentUser);
                }

                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
            return contactsGrp;
        }

        /// <summary>
        /// To get the distribution list members
        /// </summary>
        /// <param name="distributionlistFolder"></param>
        /// <returns></returns>
        public List<Contact> GetDistributionListMembers(ref string logMessage, string distributionlistFolder)
        {
            // Returns the members of one Exchange group that the current user belongs to, matched
            // by exact name against the user's memberships. A group name the user is not a member
            // of gives an empty list. Errors are logged, and the contacts gathered so far are
            // returned with logMessage set.
            List<Contact> contacts = new List<Contact>();
            AddressEntry currentUser = null;
            ExchangeUser currentUserAsExchUser = null;
            AddressEntries memberOfList = null;
            ExchangeDistributionList list = null;
            AddressEntries distListMembers = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                currentUser = outLook.Session.CurrentUser.AddressEntry;

                if (currentUser.Type == "EX")
                {
                    currentUserAsExchUser = currentUser.GetExchangeUser();

                    if (currentUserAsExchUser != null)
                    {
                        memberOfList = currentUserAsExchUser.GetMemberOfList();

                        if (memberOfList != null)
                        {
                            foreach (AddressEntry item in memberOfList)
                            {
                                // Only groups from the user's own membership list are searched, so
                                // other groups in the directory are never found by name.
                                if (item.Name == distributionlistFolder)
                                {
                                    list = item.GetExchangeDistributionList();
                                    // Reading the members of a group entry that is not an Exchange
                                    // group makes list null. This line then throws into the catch.
                                    distListMembers = list.GetExchangeDistributionListMembers();

                                    if (distListMembers == null)
                                    {
                                        // A null member collection ends the search with an empty
                                        // list, since the break also leaves the outer loop.
                                        break;
                                    }

                                    foreach (var memberEntry in distListMembers)
                                    {
                                        // GetExchangeUser gives null for entries that are not
                                        // Exchange users, such as nested groups or outside
                                        // contacts, so those members are skipped.
                                        ExchangeUser user = ((AddressEntry)memberEntry).GetExchangeUser();
                                        if (user != null)
                                        {
                                            var contact = new Contact
                                            {
                                                Name = user.Name,
                                                ID = user.ID,
                                                Address = user.PrimarySmtpAddress,
                                                Company = user.CompanyName,
                                                Fax = user.BusinessTelephoneNumber
                                            };
                                            contacts.Add(contact);
                                        }

                                    }
                                    // Only the first group with the matching name is read.
                                    break;
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting distribution list members : {0}", e);
                logMessage = "Error:" + e.Message;
            }
            finally
            {
                if (list != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(list);
                }

                if (distListMembers != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(distListMembers);
                }

                if (memberOfList != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(memberOfList);
                }

                if (currentUserAsExchUser != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(currentUserAsExchUser);
                }

                if (currentUser != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(currentUser);
                }

            }

            return contacts;
        }

        #region Contact Group

        /// <summary>
        /// Get group contact members list
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="groupFolderName"></param>
        /// <returns></returns>
        public List<Contact> GetGroupContactsMembers(ref string logMessage, string groupFolderName)
        {
            // Lists the member names of the contact group named groupFolderName in the default
            // Contacts folder. Only Name is filled on each Contact.
            MAPIFolder folder = null;

            try
            {
                List<Contact> groupMembers = new List<Contact>();

                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                folder = mapi.GetDefaultFolder(OlDefaultFolders.olFolderContacts);


                foreach (DistListItem contacts in folder.Items.OfType<DistListItem>())
                {
                    if (groupFolderName == contacts.DLName)
                    {
                        for (int i = 1; i <= contacts.MemberCount; i++)
                        {
                            // Members are read by 1-based index up to MemberCount.
                            Recipient member = contacts.GetMember(i);
                            groupMembers.Add(new Contact
                            {
                                Name = member.Name
                            });
                        }
                        // Only the first group with the matching name is read. If no group
                        // matches, the result is an empty list.
                        break;
                    }
                }
                return groupMembers;
            }
            catch (Exception e)
            {
                logMessage = "Error : " + e.Message;
                log.ErrorFormat("Error while getting group contact members : {0}", e);
                // Unlike most list methods here, an error returns a new empty list, so members
                // read before the failure are dropped.
                return new List<Contact>();
            }
            finally
            {
                if (folder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }

                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// Update group contact members
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="groupContactName"></param>
        /// <param name="groupFolderName"></param>
        /// <param name="newContact"></param>
        public void UpdateGroupContactsMembers(ref string logMessage, Contact newContact, string groupContactName, string groupFolderName)
        {
            // Finds the contact group named groupFolderName. It edits the contact item behind each
            // member named groupContactName, setting name, company and fax from newContact. It
            // does not log errors. Every failure, including a missing contact item, comes back as
            // a "Member not found" message.
            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                foreach (DistListItem contacts in mapi.GetDefaultFolder(OlDefaultFolders.olFolderContacts).Items.OfType<DistListItem>())
                {
                    if (groupFolderName == contacts.DLName)
                    {
                        // There is no break inside this loop, so each member of the group with
                        // that exact name has its contact updated.
                        for (int i = 1; i <= contacts.MemberCount; i++)
                        {
                            Recipient member = contacts.GetMember(i);

                            if (member.Name == groupContactName)
                            {
                                // The member's address entry leads to its contact item. A member
                                // that is not a contact gives null, and the exception goes to the
                                // catch, which reports it as member not found.
                                ContactItem objcontact = member.AddressEntry.GetContact();
                                objcontact.FullName = newContact.Name;
                                objcontact.CompanyName = newContact.Company;
                                objcontact.BusinessFaxNumber = newContact.Fax;
                                // Save writes the changed contact item itself, not the group. The
                                // group's stored member name may still show the old value.
                                objcontact.Save();
                            }
                        }
                        // Only the first group with the matching name is processed.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                logMessage = "Member not found in this folder : Error:" + e.Message;
            }
        }


        /// <summary>
        /// Get Contact Groups
        /// </summary>
        /// <returns></returns>
        public List<AddressBookFolder> GetOutlookContactGroupFolder()
        {
            // Lists the name of each contact group stored directly in the default Contacts folder,
            // tagged "Contact Group". Groups inside subfolders are not searched. Errors are
            // logged, and the groups found so far are returned.
            List<AddressBookFolder> folders = new List<AddressBookFolder>();
            MAPIFolder contactFolder = null;

            try
            {

                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");
                contactFolder = mapi.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                // OfType keeps only contact group items, so contacts in the same folder are
                // ignored.
                foreach (DistListItem contact in contactFolder.Items.OfType<DistListItem>())
                {
                    var folderDetail = new AddressBookFolder
                    {
                        DisplayItem = contact.DLName,
                        FolderCategories = "Contact Group"
                    };

                    folders.Add(folderDetail);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting contact group : {0}", e);
            }
            finally
            {
                if (contactFolder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contactFolder);
                }

                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }

            return folders;
        }
        #endregion

        /// <summary>
        /// Get Contact Folder
        /// </summary>
        /// <returns></returns>
        public List<AddressBookFolder> GetOutlookContactFolder()

        {
            // Lists subfolders of the default Contacts folder by name, tagged "Contact Folder".
            // Only subfolders after the first iFolderCountMax in enumeration order are returned.
            List<AddressBookFolder> folders = new List<AddressBookFolder>();
            MAPIFolder folder = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                folder = outLook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts);
                // Resetting before the loop makes each call count from zero, whatever an earlier
                // call left in the field.
                iFolderCountMin = 0;
                foreach (Folder items in folder.Folders)
                {
                    iFolderCountMin++;
                    // The test is strict: for ten subfolders, counts 1 to 7 are skipped and
                    // folders 8, 9 and 10 are added, giving three entries. Seven or fewer
                    // subfolders give an empty list.
                    if (iFolderCountMin > iFolderCountMax)
                    {
                        var folderdetail = new AddressBookFolder
                        {
                            DisplayItem = items.Name,
                            FolderCategories = "Contact Folder"
                        };
                        folders.Add(folderdetail);
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting contact folder : {0}", e);
            }
            finally
            {
                if (folder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
            return folders;
        }

        /// <summary>
        /// Get outlook contacts
        /// </summary>
        /// <param name="logMessage"></param>
        /// <returns></returns>
        public List<Contact> GetOutlookContacts(ref string logMessage)

        {
            // Builds contacts from the Global Address List, keeping only entries that are Exchange
            // users. It fills name, ID, primary SMTP address, company and a telephone number for
            // each.
            List<Contact> contacts = new List<Contact>();
            AddressList globalAddressList = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                // A failure to get the Global Address List is caught here and put into logMessage.
                // globalAddressList stays null, so the method returns an empty list without
                // logging.
                try
                {
                    globalAddressList = mapi.Session.GetGlobalAddressList();
                }
                catch (Exception e)
                {
                    logMessage = "Error:" + e.Message;
                }
                if (globalAddressList != null)
                {
                    foreach (AddressEntry addressEntry in globalAddressList.AddressEntries)
                    {
                        if (addressEntry != null)
                        {
                            // Entries that are not Exchange users, such as groups or outside
                            // contacts, give null here and are left out of the result.
                            ExchangeUser user = addressEntry.GetExchangeUser();

                            if (user != null)
                            {
                                var contact = new Contact
                                {
                                    Name = user.Name,
                                    ID = user.ID,
                                    Address = user.PrimarySmtpAddress,
                                    Company = user.CompanyName,
                                    Fax = user.BusinessTelephoneNumber
                                };
                                contacts.Add(contact);
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An error during the loop logs the exception and returns the contacts gathered so
                // far. logMessage is not set in this case.
                log.ErrorFormat("Error while getting outlook contact : {0}", e);
            }
            finally
            {
                if (globalAddressList != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(globalAddressList);
                }

                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
            return contacts;
        }

        /// <summary>
        /// Get outlook groups
        /// </summary>
        /// <param name="logMessage"></param>
        /// <returns></returns>
        public List<Contact> GetOutlookSharedGroup(ref string logMessage)
        {
            // Reads every contact in each folder of the "Shared Contacts" navigation group of the
            // running Outlook window. Display names of the form "Name (address)" are cut down to
            // the part inside the parentheses. On any error it sets logMessage and returns an
            // empty list.
            MAPIFolder folder = null;
            ContactsModule contactsModule = null;

            try
            {
                string emailAdd = string.Empty;
                List<Contact> sharedContacts = new List<Contact>();

                if (outLook == null)
                {
                    outLook = new Application();
                }

                folder = outLook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
                // ActiveExplorer returns null when Outlook has no open window. The next call then
                // throws, and the catch returns an empty list. GetSharedContactsGroup avoids this
                // by opening its own explorer.
                contactsModule = outLook.ActiveExplorer().NavigationPane.Modules
                    .GetNavigationModule(OlNavigationModuleType.olModuleContacts) as ContactsModule;
                foreach (NavigationGroup group in contactsModule.NavigationGroups)
                {
                    // The group is found by this fixed name, so a different group title in Outlook
                    // yields an empty list.
                    if (group.Name == "Shared Contacts")
                    {
                        foreach (NavigationFolder item in group.NavigationFolders)
                        {
                            // The foreach casts each item to ContactItem. A contact group or other
                            // item in a shared folder throws, and the whole result becomes an
                            // empty list.
                            foreach (ContactItem contactItem in item.Folder.Items)
                            {

                                // Splitting on '(' takes what follows the first parenthesis.
                                // "Sales Desk (desk)" splits to ["Sales Desk ", "desk)"], and the
                                // join and trim leave "desk". A null display name becomes "",
                                // which gives one part and uses the branch below.
                                string[] eachMail = (contactItem.Email1DisplayName ?? string.Empty).Split('(');
                                if (eachMail.Length > 1)
                                {
                                    emailAdd = string.Join(")", eachMail.Skip(1)).TrimEnd(')');
                                }
                                else
                                {
                                    // With no parenthesis in the display name, the stored
                                    // Email1Address is used as it is.
                                    emailAdd = contactItem.Email1Address;
                                }
                                sharedContacts.Add(new Contact
                                {
                                    Name = contactItem.FullName,
                                    ID = contactItem.EntryID,
                                    Address = emailAdd,
                                    Company = contactItem.CompanyName,
                                    Fax = contactItem.BusinessFaxNumber,
                                });
                            }
                        }
                    }
                }
                // The return inside try still runs the finally block, so the module and folder are
                // released before the caller gets the list.
                return sharedContacts;
            }
            catch (Exception e)
            {
                logMessage = "Error:" + e.Message;
                log.ErrorFormat("Error while getting outlook shared group : {0}", e);
                return new List<Contact>();
            }
            finally
            {
                if (contactsModule != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contactsModule);
                }


                if (folder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// to implement the shared contacts
        /// </summary>
        /// <param name="contactfolder"></param>
        /// <returns></returns>
        public List<Contact> ItemsInFolder(string contactfolder)
        {
            // Lists the contacts in one named subfolder of the default Contacts folder. Errors are
            // logged, and the contacts gathered so far are returned.
            List<Contact> contacts = new List<Contact>();
            Folder folder = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                // The Folders indexer takes the subfolder name. A missing name or an object that
                // is not a Folder ends in the catch, giving an empty list.
                folder =
                     (outLook.Session.GetDefaultFolder(
                        OlDefaultFolders.olFolderContacts)).Folders[
                        contactfolder] as Folder;

                foreach (var item in folder.Items)
                {
                    // The type pattern skips contact groups and other non-contact items instead of
                    // throwing on them.
                    if (item is ContactItem contactResult)
                    {
                        var contact = new Contact
                        {
                            Name = contactResult.FullName,
                            ID = contactResult.EntryID,
                            Company = contactResult.CompanyName,
                            Fax = contactResult.BusinessFaxNumber
                        };
                        contacts.Add(contact);

                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting shared contacts group {0}: ", e);
            }
            finally
            {
                if (folder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
            }
            return contacts;
        }

        /// <summary>
        /// To get the shared contact members
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public List<Contact> GetSharedContactsMembers(ref string logMessage, string groupName)
        {
            // Like GetOutlookSharedGroup, but reads only the folder in the "Shared Contacts" group
            // whose display name equals groupName. It needs an open Outlook window for
            // ActiveExplorer.
            Folder folder = null;
            ContactsModule myContactsModule = null;

            try
            {
                string emailAdd = string.Empty;
                List<Contact> sharedContacts = new List<Contact>();
                if (outLook == null)
                {
                    outLook = new Application();
                }

                folder = outLook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
                myContactsModule = outLook.ActiveExplorer().NavigationPane.Modules.GetNavigationModule(OlNavigationModuleType.olModuleContacts) as ContactsModule;
                foreach (NavigationGroup group in myContactsModule.NavigationGroups)
                {
                    if (group.Name == "Shared Contacts")
                    {
                        foreach (NavigationFolder item in group.NavigationFolders)
                        {
                            // The exact, case-sensitive match picks one shared folder. If none
                            // matches, the empty list at the end is returned.
                            if (groupName == item.DisplayName)
                            {
                                // Each item is cast to ContactItem, so a non-contact item throws
                                // and the catch returns an empty list with logMessage set.
                                foreach (ContactItem contactItem in item.Folder.Items)
                                {
                                    sharedContacts.Add(new Contact
                                    {
                                        Name = contactItem.FullName,
                                        ID = contactItem.EntryID,
                                        Address = contactItem.Email1Address,
                                        Company = contactItem.CompanyName,
                                        Fax = contactItem.BusinessFaxNumber,
                                    });
                                }

                                // Returns as soon as the first matching folder has been read. The
                                // finally block still releases the module and folder.
                                return sharedContacts;

                            }
                        }
                    }
                }
                return sharedContacts;
            }
            catch (Exception e)
            {
                logMessage = " Error:" + e.Message;
                log.ErrorFormat("Error while getting shared contact members {0}: ", e);
                return new List<Contact>();
            }
            finally
            {
                if (myContactsModule != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(myContactsModule);
                }
                if (folder != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }

                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
        }

        /// <summary>
        /// To get the email id
        /// </summary>
        /// <returns></returns>
        public string EmailID()
        {
            // Despite its name, returns the session's current profile name, or "" when it is null
            // or an error occurs.
            string msg = "";

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                msg = mapi.Session.CurrentProfileName == null ? "" : mapi.Session.CurrentProfileName;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting emailid : {0}", e);
            }
            finally
            {
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
            return msg;
        }

        /// <summary>
        /// To get the profile name
        /// </summary>
        /// <returns></returns>
        public string DefaultProfile()
        {
            // Returns Outlook's default profile name, or "" if reading it throws. No COM object is
            // released here.
            string msg = "";

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }
                msg = outLook.DefaultProfileName;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting default profile {0}: ", e);
            }
            return msg;
        }
        /// <summary>
        /// Fetch only the subfolders
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="contactList"></param>
        private void GetFolders(MAPIFolder folder, List<Contact> contactList)
        {
            // Walks the folder tree depth first and adds entries only at folders with no
            // subfolders. For each item in such a folder, every Global Address List entry is
            // appended. A leaf with 3 items and a list of 50 entries adds 150 contacts.
            if (folder.Folders.Count == 0)
            {
                Items contacts = folder.Items;
                // j runs from 1 to Count inclusive because Outlook item collections are 1-based.
                for (int j = 1; j < contacts.Count + 1; j++)
                {
                    var folderContact = contacts[j];
                    // The address list is taken from the Session of the item itself.
                    foreach (AddressEntry addressEntry in
                        (folderContact.Session.GetGlobalAddressList() as AddressList).AddressEntries)
                    {
                        if (addressEntry != null)
                        {
                            contactList.Add(new Contact
                            {
                                Name = addressEntry.Name,
                                ID = addressEntry.ID,
                                Address = addressEntry.Address
                            });
                        }
                    }
                }
            }
            else
            {
                // Folders are indexed from 1, and each subfolder is searched the same way before
                // the next one starts.
                for (int i = 1; i < folder.Folders.Count + 1; i++)
                {
                    GetFolders(folder.Folders[i], contactList);
                }
            }
        }


        #region Mailbox related methods

        /// <summary>
        /// Get mailboxes
        /// </summary>
        /// <returns></returns>
        public List<Mailbox> GetOutlookMailboxList(ref string logMessage)
        {
            // Lists the Exchange mailboxes open in the profile, one per store top-level folder.
            // Errors set logMessage and return the mailboxes found so far.
            var mailboxes = new List<Mailbox>();
            Folders folders = null;

            try
            {
                log.InfoFormat("Attempting to load mailbox list.");

                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                folders = mapi.Session.Folders;

                foreach (Folder folder in folders)
                {
                    // Public folder stores and stores that are not on Exchange, such as local data
                    // files, are skipped. Primary, delegate and additional Exchange mailboxes stay
                    // in the list.
                    if (folder.Store.ExchangeStoreType != OlExchangeStoreType.olExchangePublicFolder
                        && folder.Store.ExchangeStoreType != OlExchangeStoreType.olNotExchange)
                    {
                        var mailbox = new Mailbox();
                        mailbox.MailboxName = folder.Name;
                        // Only the primary Exchange mailbox is flagged as default, so at most one
                        // mailbox per primary store carries the flag.
                        mailbox.IsDefaultMailbox = folder.Store.ExchangeStoreType == OlExchangeStoreType.olPrimaryExchangeMailbox;
                        mailboxes.Add(mailbox);
                    }
                }
            }
            catch (Exception e)
            {
                logMessage = "Error:" + e.Message;
                log.ErrorFormat("Error while loading Mailbox list : {0}", e);
            }
            finally
            {
                if (folders != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(folders);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }

            return mailboxes;
        }

        /// <summary>
        /// To get the profile default email address
        /// </summary>
        /// <returns></returns>
        public string GetDefaultProfileEmailAddress()
        {
            // Returns the primary SMTP address of the current user when that user is an Exchange
            // account. Other account types and errors give "".
            string defaultEmailID = "";
            AddressEntry userAddressEntry = null;

            try
            {
                if (outLook == null)
                {
                    outLook = new Application();
                }

                mapi = outLook.GetNamespace("MAPI");

                userAddressEntry = outLook.Session.CurrentUser.AddressEntry;

                // Only "EX" entries can be turned into an Exchange user. Other address types
                // return the empty default.
                if (userAddressEntry.Type == "EX")
                {
                    ExchangeUser exchangeUser = userAddressEntry.GetExchangeUser();
                    if (exchangeUser != null)
                    {
                        defaultEmailID = exchangeUser.PrimarySmtpAddress;
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error while getting profile default Email address : {0}", e);
            }
            finally
            {
                if (userAddressEntry != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(userAddressEntry);
                }
                if (mapi != null)
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(mapi);
                }
            }
            return defaultEmailID;
        }
        #endregion
    }
}
