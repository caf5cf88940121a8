/*
 * Reads and edits contacts in an Exchange mailbox through the EWS managed API and turns them into
 * the application's own Contact and AddressBookFolder records. The listing calls walk the Contacts
 * folder tree, private folders of a given name, the directory (through 26 single-letter
 * ResolveName calls) and distribution groups (through ExpandGroup). The edit calls find one
 * contact and then change, create or hard-delete it. All instance members share the protected
 * service field, which has to be set beforehand; CreateContact alone returns false when it is not.
 * The directory calls also leave their last query in the shared nrUniqueNames field.
 */
using log4net;
using Microsoft.Exchange.WebServices.Data;
using P2FModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Security;
using System.Security.Cryptography;

namespace DorroVo
{
    /// <summary>
    /// The service field is never assigned in this class, so a derived type has to set it. Every
    /// instance method except CreateContact uses it without a null check, either directly or by
    /// passing it to FindContactByDisplayName, and HasService tells a caller whether it is set.
    /// </summary>
    public abstract class ContactProvider
    {
        /// <summary>
        /// Holds the exchange service
        /// </summary>
        protected ExchangeService service;

        /// <summary>
        /// The nr unique names
        /// </summary>
        protected IQueryable<NameResolution> nrUniqueNames { get; set; }

        /// <summary>
        /// Has Exchange Service
        /// </summary>
        public bool HasService { get { return this.service != null; } }

        public bool IsCancelled { get; set; }

        /// <summary>
        /// Autodiscovers url
        /// </summary>
        public Uri AutodiscoverUrl { get; set; }

        /// <summary>
        /// Email address
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets the exchange folders.
        /// </summary>
        public List<AddressBookFolder> GetExchangeFolders()
        {
            ExtendedPropertyDefinition PR_FOLDER_TYPE = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);
            List<AddressBookFolder> folders = new List<AddressBookFolder>();
            bool morefolders = true;
            const short NUM_PER_PAGE = 1000;
            short offset = 0;
            // This result is read only through Any() below, to find out whether the root Contacts
            // folder holds any item at all; that decides whether the plain "Contacts" entry is
            // added.
            ItemView view1 = new ItemView(9999);
            var containsItems = service.FindItems(WellKnownFolderName.Contacts, view1);
            while (morefolders)
            {
                // With OffsetBasePoint.End the offset is counted from the end of the result set
                // rather than its start. The offset grows by 1000 for each page while the server
                // reports more folders.
                FolderView view = new FolderView(NUM_PER_PAGE, offset, OffsetBasePoint.End);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                view.PropertySet.Add(PR_FOLDER_TYPE);
                view.PropertySet.Add(FolderSchema.ParentFolderId);
                view.PropertySet.Add(FolderSchema.DisplayName);
                view.PropertySet.Add(FolderSchema.FolderClass);
                view.PropertySet.Add(FolderSchema.TotalCount);
                // Deep traversal returns subfolders at any depth below Contacts, not just its
                // direct children.
                view.Traversal = FolderTraversal.Deep;
                FindFoldersResults findResults = service.FindFolders(WellKnownFolderName.Contacts, view);
                if (findResults != null)
                {
                    foreach (var folder in findResults.Folders)
                    {
                        
                        // The "GAL Contacts" folder is kept whatever its count or class, and
                        // GetAddressBookFolder turns it into a "Global Address List" entry. Any
                        // other folder needs three things: a name other than "Recipient Cache", at
                        // least one item, and class "IPF.Contact". For example, an empty "Clients"
                        // folder of class IPF.Contact is skipped, while one holding 3 items is
                        // listed.
                        if (folder.DisplayName == "GAL Contacts")
                        {
                            folders.Add(GetAddressBookFolder(folder));
                        }
                        else
                        {
                            if (folder.DisplayName != "Recipient Cache" && folder.TotalCount > 0)
                            {
                                if (folder.FolderClass == "IPF.Contact")
                                {
                                    folders.Add(GetAddressBookFolder(folder));
                                }

                            }
                        }
                    }
                }
                // This check sits inside the paging loop, so it is limited to the first page, and
                // the "Contacts" entry is added once.
                if (offset == 0 && containsItems.Any())
                {
                    AddressBookFolder contactsFolder = new AddressBookFolder()
                    {
                        DisplayItem = "Contacts",
                        FolderCategories = "Contacts"
                    };
                    folders.Add(contactsFolder);
                }
                if (findResults != null)
                {
                    // A null result ends paging as well, so the loop runs at most once when the
                    // server returns nothing.
                    morefolders = findResults.MoreAvailable;
                }
                else
                {
                    morefolders = false;
                }
                if (morefolders)
                    offset += NUM_PER_PAGE;
            }


            return folders;
        }


        //Private Folder Contacts
        public void PrivateFoldersContacts(string folderName, string contactDisplayName, Contact contact, string operationType)
        {

            // Only the first 200 items of each matching folder are searched, so a contact beyond
            // that point is not found by Update or Delete.
            var itemView = new ItemView(200, 0);
            int NUM_PER_PAGE = 1000;
            ExtendedPropertyDefinition PR_FOLDER_TYPE = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);
            short offset = 0;
            // A single page of up to 1000 folders is read here, with no paging loop, so folders
            // beyond that page are not considered.
            FolderView view = new FolderView(NUM_PER_PAGE, offset, OffsetBasePoint.End);

            view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            view.PropertySet.Add(PR_FOLDER_TYPE);
            view.PropertySet.Add(FolderSchema.ParentFolderId);
            view.PropertySet.Add(FolderSchema.DisplayName);
            view.PropertySet.Add(FolderSchema.FolderClass);
            view.PropertySet.Add(FolderSchema.TotalCount);
            view.Traversal = FolderTraversal.Deep;
            FindFoldersResults findResults = service.FindFolders(WellKnownFolderName.Contacts, view);

            if (findResults != null)
            {

                // When several folders share the name, they are visited in the order returned, and
                // the method returns as soon as one action has been carried out.
                foreach (var folder in findResults.Folders.Where(x => x.DisplayName.Equals(folderName)))
                {
                    // The Create branch saves the new contact in the first folder of that name,
                    // whether or not the folder holds items yet.
                    if (operationType == "Create")
                    {
                        Microsoft.Exchange.WebServices.Data.Contact newContact = new Microsoft.Exchange.WebServices.Data.Contact(service);
                        newContact.DisplayName = contact.Name;
                        // The name is split at its first space. For "Ann Marie Lee", the given
                        // name is "Ann" and the surname is "Marie Lee". A name with no space
                        // becomes the given name alone, and the surname is left unset.
                        if (contact.Name.IndexOf(' ') > -1)
                        {
                            newContact.GivenName = contact.Name.Substring(0, contact.Name.IndexOf(' '));
                            newContact.Surname = contact.Name.Substring(contact.Name.IndexOf(' ') + 1);
                        }
                        else
                        {
                            newContact.GivenName = contact.Name;
                        }
                        newContact.CompanyName = contact.Company;
                        newContact.PhoneNumbers[PhoneNumberKey.BusinessFax] = contact.Fax;
                        newContact.Save(folder.Id);
                        return;
                    }
                    // Folders reporting no items are skipped without a FindItems call.
                    if (folder.TotalCount > 0)
                    {

                        foreach (var item in service.FindItems(folder.Id, itemView))
                        {
                            if (item is Microsoft.Exchange.WebServices.Data.Contact)
                            {
                                var contactExchange = item as Microsoft.Exchange.WebServices.Data.Contact;
                                // The display name comparison is exact and case-sensitive. Only
                                // the first contact that matches in a folder is acted on.
                                if (contactExchange.DisplayName == contactDisplayName)
                                {
                                    if (operationType == "Update")
                                    {
                                        contactExchange.DisplayName = contact.Name;

                                        if (contact.Name.IndexOf(' ') > -1)
                                        {
                                            // Same first-space split as in Create. A name without
                                            // a space leaves the stored surname as it was, because
                                            // only GivenName is assigned.
                                            contactExchange.GivenName = contact.Name.Substring(0, contact.Name.IndexOf(' '));
                                            contactExchange.Surname = contact.Name.Substring(contact.Name.IndexOf(' ') + 1);
                                        }
                                        else
                                        {
                                            contactExchange.GivenName = contact.Name;
                                        }
                                        contactExchange.CompanyName = contact.Company;
                                        contactExchange.PhoneNumbers[PhoneNumberKey.BusinessFax] = contact.Fax;
                                        // AlwaysOverwrite writes these values even if the item
                                        // changed on the server after it was read.
                                        contactExchange.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite);
                                        return;
                                    }
                                    else if (operationType == "Delete")
                                    {
                                        // HardDelete removes the item permanently instead of
                                        // moving it to Deleted Items.
                                        contactExchange.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                        return;
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        
        /// <summary>
        /// Gets the contacts from Exchange server
        /// </summary>
        /// <returns>Contacts</returns>
        public List<Contact> GetContacts()
        {
            // Builds one Contact per distinct directory mailbox, taking the name, company and
            // business fax from the contact details that ResolveName returns.
            List<Contact> contacts = new List<Contact>();
            string[] alphabet = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" }; //first create an array of the alphabet chars

            List<NameResolution> nrGal = new List<NameResolution>();

            foreach (string s in alphabet)
            {
                // Passing true asks ResolveName to return contact details, which is what fills
                // nrVal.Contact below. The 26 calls are made in sequence, so this costs 26 server
                // round trips.
                nrGal.AddRange(service.ResolveName(s, ResolveNameSearchLocation.DirectoryOnly, true).ToArray()); //run that list through the ResolveName operation once for each letter in the alphabet. (This is necessary because ResolveName can only return at most 100 matches, so by providing only 1 letter we can be reasonably sure that we enumerate all of the users in a GAL!  ....mostly...)

            }
            // An entry matching several letters is returned once per letter, so the batches are
            // reduced to one entry per mailbox address. The result is stored in the shared
            // nrUniqueNames field, so later calls overwrite it.
            nrUniqueNames = nrGal.GroupBy(n => n.Mailbox.Address).Select(g => g.First()).AsQueryable();  //I know that ResolveName is actually case-insensitive, so we'll just return the distinct names 

            // Grouping by address uses ordinary string equality, so two addresses that differ only
            // in letter case stay as separate entries.
            foreach (NameResolution nrVal in nrUniqueNames)
            {
                string phn = null;
                // TryGetValue leaves phn null when the entry has no business fax, so Fax ends up
                // null rather than empty.
                nrVal.Contact.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out phn);
                byte[] storeEntryId = null;
                nrVal.Contact.TryGetProperty(ItemSchema.StoreEntryId, out storeEntryId);

                // A directory entry without an item Id gets an empty ID. Address holds the mailbox
                // address, unlike GetAllContacts, which leaves it empty.
                contacts.Add(new Contact
                {
                    Name = nrVal.Contact.DisplayName,
                    ID = nrVal.Contact.Id == null ? "" : nrVal.Contact.Id.UniqueId,
                    Fax = phn,
                    Address = nrVal.Mailbox.Address,
                    Company = nrVal.Contact.CompanyName

                });
            }
            return contacts;
        }

        /// <summary>
        /// Get the public distribution list of the email id
        /// </summary>
        /// <param name="emailId"></param>
        public List<AddressBookFolder> PublicDistributionGroups(string emailId)
        {
            // Returns the public groups in the directory that list emailId among their expanded
            // members, as entries with the group name and the group address.
            List<AddressBookFolder> Contacts = new List<AddressBookFolder>();
            string[] alphabet = new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o", "p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z" }; //first create an array of the alphabet chars
            try
            {
                List<NameResolution> nrGal = new List<NameResolution>();

                foreach (string s in alphabet)
                {
                    nrGal.AddRange(service.ResolveName(s, ResolveNameSearchLocation.DirectoryOnly, true).ToArray()); //run that list through the ResolveName operation once for each letter in the alphabet. (This is necessary because ResolveName can only return at most 100 matches, so by providing only 1 letter we can be reasonably sure that we enumerate all of the users in a GAL!  ....mostly...)

                }
                // This deduplication by address works the same way as in GetContacts. The filters
                // below are added onto the same field.
                nrUniqueNames = nrGal.GroupBy(n => n.Mailbox.Address).Select(g => g.First()).AsQueryable();  //I know that ResolveName is actually case-insensitive, so we'll just return the distinct names

                // The mailbox type is compared by its enum name, so only entries whose type is
                // PublicGroup are kept; entries with no type are dropped.
                nrUniqueNames = nrUniqueNames.Where(m => m.Mailbox.MailboxType.HasValue && m.Mailbox.MailboxType.Value.ToString() == "PublicGroup");
                // This filter is deferred: ExpandGroup runs once per remaining group only when the
                // query is enumerated. Membership is decided by an exact, case-sensitive
                // comparison of each member address with emailId. Because the deferred query is
                // kept in the field, enumerating nrUniqueNames again repeats those server calls.
                nrUniqueNames = nrUniqueNames.
                        Where(n => service.ExpandGroup(n.Mailbox.Address).Members.Any(m => m.Address == emailId));
                // ToList runs the query, including every ExpandGroup call, before any entry is
                // added. A failure there therefore reaches the catch with Contacts still empty.
                foreach (var resolution in nrUniqueNames.ToList())
                {
                   
                    Contacts.Add(new AddressBookFolder
                    {
                        DisplayItem = resolution.Contact.DisplayName,
                        FolderCategories = resolution.Mailbox.Address
                    });
                }

            }
            catch
            {

            }
            return Contacts;
        }

        /// <summary>
        /// Updates the contact.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <param name="oldContactName"></param>
        /// <param name="oldFax"></param>
        /// <exception cref="DorroVo.ContactStoreProvider.CannotModifyContactException"> Contact not found</exception>
        public void UpdateContact(Contact contact, string oldContactName, string oldFax)
        {

            // The contact is looked up by its old name, together with its old fax when that is not
            // null or empty. If several contacts match, the first one found is changed.
            var contactExchange = FindContactByDisplayName(service, oldContactName, oldFax);


            if (contactExchange == null)
            {
                // The slash is added only when neither string equals "". For example, "Ann Lee"
                // and "555" give "• Ann Lee / 555", while "Ann Lee" with an empty fax gives "• Ann
                // Lee" after Trim.
                string dot = "";
                if (oldContactName != "" && oldFax != "")
                {
                    dot = "/";
                }
                throw new ContactStoreProvider.CannotModifyContactException(("•" + " " + oldContactName + " " + dot + " " + oldFax).Trim());
            }


            // Same first-space split as the other write paths. The item carries only its id and
            // display name, so unset fields are not sent and keep their server values.
            contactExchange.DisplayName = contact.Name;
            if (contact.Name.IndexOf(' ') > -1)
            {
                contactExchange.GivenName = contact.Name.Substring(0, contact.Name.IndexOf(' '));
                contactExchange.Surname = contact.Name.Substring(contact.Name.IndexOf(' ') + 1);
            }
            else
            {
                contactExchange.GivenName = contact.Name;
            }
            contactExchange.CompanyName = contact.Company;
            contactExchange.PhoneNumbers[PhoneNumberKey.BusinessFax] = contact.Fax;

            contactExchange.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite);
        }

        /// <summary>
        /// Creates the contact.
        /// </summary>
        /// <param name="contact">The contact.</param>
        public bool CreateContact(Contact contact)
        {
            // This is the only instance method that checks the service before using it, and it
            // reports a missing service as false rather than throwing.
            if (service == null)
            { return false; }

            Microsoft.Exchange.WebServices.Data.Contact contactExchange = new Microsoft.Exchange.WebServices.Data.Contact(service);
            contactExchange.DisplayName = contact.Name;
            if (contact.Name.IndexOf(' ') > -1)
            {
                contactExchange.GivenName = contact.Name.Substring(0, contact.Name.IndexOf(' '));
                contactExchange.Surname = contact.Name.Substring(contact.Name.IndexOf(' ') + 1);
            }
            else
            {
                contactExchange.GivenName = contact.Name;
            }
            contactExchange.CompanyName = contact.Company;
            contactExchange.PhoneNumbers[PhoneNumberKey.BusinessFax] = contact.Fax;
            // Save without a folder id stores the contact in the mailbox's default Contacts
            // folder.
            contactExchange.Save();

            return true;

        }

        /// <summary>
        /// Deletes the contact.
        /// </summary>
        /// <param name="contactLocal">The contact.</param>
        public Response DeleteContact(Contact contactLocal)
        {
            Response response = new Response();
            // The match is by name, plus fax when the contact has one. With several matches, only
            // the first is deleted.
            var contact = FindContactByDisplayName(service, contactLocal.Name, contactLocal.Fax);

            // A missing contact is also reported as success, so deleting the same contact twice
            // returns Success both times.
            if (contact == null)
            {
                response.Success = true;
                return response;
            }

            contact.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
            Console.WriteLine("Contact deleted.");
            response.Success = true;
            return response;
        }

        /// <summary>
        /// Finds the contact by display name.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="displayName">Display name</param>
        /// <returns>Contact</returns>
        public static Microsoft.Exchange.WebServices.Data.Contact FindContactByDisplayName(
            Microsoft.Exchange.WebServices.Data.ExchangeService service, string displayName, string businessFax)
        {
            FindItemsResults<Item> findResultsConnection = null;
            // The folder is bound only to read its TotalCount, which sizes the view below.
            ContactsFolder contactsfolder = ContactsFolder.Bind(service, WellKnownFolderName.Contacts);
            // The page size is the folder's total count, capped at 1000, so at most 1000 matches
            // are read. An empty folder still gets a view of size 1, the smallest one allowed.
            ItemView view = new ItemView(contactsfolder.TotalCount < 1000 ? Math.Max(contactsfolder.TotalCount, 1) : 1000);
            // Items come back with just their id and display name, which is enough for the Update
            // and Delete calls that UpdateContact and DeleteContact make on them.
            view.PropertySet = new PropertySet(BasePropertySet.IdOnly, new PropertyDefinitionBase[] { ContactSchema.DisplayName });

            // A null or empty fax matches on display name alone; otherwise both the display name
            // and the business fax must equal the given values. The search covers only the root
            // Contacts folder, not its subfolders.
            if (string.IsNullOrEmpty(businessFax))
            {
                SearchFilter.IsEqualTo searchFilter = new SearchFilter.IsEqualTo(ContactSchema.DisplayName, displayName);
                findResultsConnection = service.FindItems(WellKnownFolderName.Contacts, searchFilter, view);
            }
            else
            {
                List<SearchFilter> lstSearchFilter = new List<SearchFilter>();
                lstSearchFilter.Add(new SearchFilter.IsEqualTo(ContactSchema.DisplayName, displayName));
                lstSearchFilter.Add(new SearchFilter.IsEqualTo(ContactSchema.BusinessFax, businessFax));
                SearchFilter searchFilter = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstSearchFilter.ToArray());
                findResultsConnection = service.FindItems(WellKnownFolderName.Contacts, searchFilter, view);
            }

            // Count runs over the single page returned, so it is at most the view size.
            int searchCount = findResultsConnection.Count();
            if (searchCount == 1)
            {
                // The "as" cast yields null when the matching item is not a Contact, and callers
                // then treat that the same as not found.
                return findResultsConnection.Items[0] as Microsoft.Exchange.WebServices.Data.Contact;
            }
            else if (searchCount == 0)
            {
                return null;
            }
            else
            {
                // With several matches, the first one is returned. Update and delete then act on
                // that single item.
                return findResultsConnection.Items[0] as Microsoft.Exchange.WebServices.Data.Contact;
            }
        }

        /// <summary>
        /// Gets the contacts.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <returns>Contact</returns>
        public List<Contact> GetAllContacts(string folderName)
        {
            List<Contact> contacts = new List<Contact>();

            int offset = 0;
            bool MoreItems = true;
            // One view is shared by all pages and folders; its Offset is advanced per page and
            // reset after each folder.
            ItemView view = new ItemView(200, offset);
            var folders = this.GetAllContactsFolders();
            foreach (Microsoft.Exchange.WebServices.Data.Folder nextFolder in folders)
            {
                if (nextFolder.DisplayName == folderName)
                {
                    while (MoreItems)
                    {
                        FindItemsResults<Item> results = nextFolder.FindItems(view);
                        {
                            foreach (Item item in results.Items)
                            {
                                if (item is Microsoft.Exchange.WebServices.Data.Contact)
                                {
                                    var contactExchange = item as Microsoft.Exchange.WebServices.Data.Contact;

                                    // Contacts without a display name are left out of the result.
                                    if (contactExchange.DisplayName == null)
                                    {
                                        continue;

                                    }
                                    string phn = null;
                                    contactExchange.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out phn);
                                    byte[] storeEntryId = null;
                                    contactExchange.TryGetProperty(ItemSchema.StoreEntryId, out storeEntryId);
                                    // Address is always empty here, and the ID falls back to ""
                                    // when the item has no Id.
                                    contacts.Add(new Contact
                                    {
                                        Name = contactExchange.DisplayName,
                                        ID = contactExchange.Id == null ? "" : contactExchange.Id.UniqueId,
                                        Fax = phn,
                                        Address = "",
                                        Company = contactExchange.CompanyName,

                                    });
                                }
                            }
                            if (results.MoreAvailable)
                            {
                                // For a folder of 450 contacts, pages start at offsets 0, 200 and
                                // 400. The third page reports no more items, which ends the loop.
                                view.Offset = view.Offset + 200;
                            }
                            else
                            {
                                MoreItems = false;
                            }
                        }
                    }
                    // The reset lets a second folder with the same name be read from its first
                    // item.
                    view.Offset = 0;
                    MoreItems = true;
                }
            }
            return contacts;
        }

        /// <summary>
        /// Gets the contact details.
        /// </summary>
        public List<Contact> GetContactDetails()
        {
            List<Contact> Contacts = new List<Contact>();
            // One request reads up to 9999 items from the root Contacts folder only. Subfolders
            // are not searched, and no further pages are requested.
            var findResults = service.FindItems(WellKnownFolderName.Contacts, new ItemView(9999));

            foreach (var item in findResults)
            {
                if (item is Microsoft.Exchange.WebServices.Data.Contact)
                {
                    var contactExchange = item as Microsoft.Exchange.WebServices.Data.Contact;

                    string phn = null;
                    contactExchange.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out phn);
                    byte[] storeEntryId = null;
                    contactExchange.TryGetProperty(ItemSchema.StoreEntryId, out storeEntryId);
                    // Address comes from the first email address slot, or null when that slot is
                    // empty.
                    Contacts.Add(new Contact
                    {
                        Name = contactExchange.DisplayName,
                        ID = contactExchange.Id == null ? "" : contactExchange.Id.UniqueId,
                        Fax = phn,

                        Address = contactExchange.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out EmailAddress email) ? email.Address : null,
                        Company = contactExchange.CompanyName

                    });
                }
            }

            return Contacts;
        }

        /// <summary>
        /// Gets the public distribution list.
        /// </summary>
        /// <param name="groupMailBoxAddress">The group mail box address.</param>
        /// <returns>Public distribution list</returns>
        public List<Contact> GetPublicDistributionList(string groupMailBoxAddress)
        {
            List<Contact> Contact = new List<Contact>();
            // The members are those ExpandGroup returns for the group address, and the list keeps
            // their order.
            var publicGroup = service.ExpandGroup(groupMailBoxAddress);
            foreach (var member in publicGroup.Members)
            {
                // Members without a name are skipped. Fax and Company are always empty strings,
                // because a group member carries neither.
                if (member.Name != null)
                {
                    Contact.Add(new Contact
                    {
                        Name = member.Name,
                        ID = member.Id == null ? "" : member.Id.UniqueId,
                        Fax = "",
                        Address = member.Address,
                        Company = ""
                    });
                }
            }


            return Contact;
        }

        //Private Folder Contacts
        public List<Contact> GetPrivateContacts(string folderName)
        {
            List<Contact> contacts = new List<Contact>();
            // Only the first 200 items of each matching folder are read, so larger folders come
            // back truncated.
            ItemView view = new ItemView(200, 0);
            ExtendedPropertyDefinition PR_FOLDER_TYPE = null;
            FindFoldersResults findFolderResults = null;
            FolderView folderViews = null;
            short offset = 0;
            PR_FOLDER_TYPE = new ExtendedPropertyDefinition(0x10F4, MapiPropertyType.Boolean);
            int NUM_PER_PAGE = 1000;
            offset = 0;
            // As in PrivateFoldersContacts, one page of up to 1000 folders at any depth below
            // Contacts is searched, by exact display name.
            folderViews = new FolderView(NUM_PER_PAGE, offset, OffsetBasePoint.End);
            folderViews.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            folderViews.PropertySet.Add(PR_FOLDER_TYPE);
            folderViews.PropertySet.Add(FolderSchema.ParentFolderId);
            folderViews.PropertySet.Add(FolderSchema.DisplayName);
            folderViews.PropertySet.Add(FolderSchema.FolderClass);
            folderViews.PropertySet.Add(FolderSchema.TotalCount);
            folderViews.Traversal = FolderTraversal.Deep;
            findFolderResults = service.FindFolders(WellKnownFolderName.Contacts, folderViews);
            if (findFolderResults != null)
            {
                foreach (var folder in findFolderResults.Folders.Where(x => x.DisplayName.Equals(folderName)))
                {
                    if (folder.TotalCount > 0)
                    {

                        foreach (var item in service.FindItems(folder.Id, view))
                        {
                            if (item is Microsoft.Exchange.WebServices.Data.Contact)
                            {
                                var contactExchange = item as Microsoft.Exchange.WebServices.Data.Contact;

                                string phn = null;
                                contactExchange.PhoneNumbers.TryGetValue(PhoneNumberKey.BusinessFax, out phn);

                                byte[] storeEntryId = null;
                                contactExchange.TryGetProperty(ItemSchema.StoreEntryId, out storeEntryId);
                                // Unlike GetAllContacts, this fills Address from the first email
                                // address slot, or null when that slot is empty.
                                contacts.Add(new Contact
                                {
                                    Name = contactExchange.DisplayName,
                                    ID = item.Id == null ? "" : item.Id.UniqueId,
                                    Fax = phn,
                                    Address = contactExchange.EmailAddresses.TryGetValue(EmailAddressKey.EmailAddress1, out EmailAddress email) ? email.Address : null,
                                    Company = contactExchange.CompanyName
                                });
                            }
                        }
                    }
                }
            }
            return contacts;
        }
        /// <summary>
        /// Maps a folder to the entry shown in the address book list. The GAL folder becomes
        /// "Global Address List" and keeps its own name as its category. Every other folder shows
        /// its name with the category "Private Contact Folder".
        /// </summary>
        private AddressBookFolder GetAddressBookFolder(Microsoft.Exchange.WebServices.Data.Folder f)
        {
            if (f.DisplayName == "GAL Contacts")
            {
                return new AddressBookFolder()
                {
                    DisplayItem = "Global Address List",
                    FolderCategories = f.DisplayName
                };
            }
            return new AddressBookFolder()
            {
                DisplayItem = f.DisplayName,
                FolderCategories = "Private Contact Folder"
            };
        }
        #region Private Properties And Methods

        /// <summary>
        /// Returns the contacts folders.
        /// Gets the contacts folders.
        /// </summary>
        /// <returns>Contacts</returns>
        private System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Folder> GetAllContactsFolders()
        {
            // Set up the return collection
            System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Folder> folders = new System.Collections.ObjectModel.Collection<Microsoft.Exchange.WebServices.Data.Folder>();

            // Bind to the Exchange Contacts Folder
            Microsoft.Exchange.WebServices.Data.ContactsFolder contactsFolder = Microsoft.Exchange.WebServices.Data.ContactsFolder.Bind(service,
                                                                   Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Contacts);
            // Add it to the return collection
            folders.Add(contactsFolder);

            // Indicate whether more subfolders are available from the below query
            int offset = 0;
            bool moreItems = true;
            // Pages of 100 folders are read from the start of the result, counting from the root
            // Contacts folder downward at any depth.
            FolderView folderView = new FolderView(100, offset);
            folderView.Traversal = FolderTraversal.Deep;
            folderView.PropertySet = new PropertySet(BasePropertySet.IdOnly);

            //Issue the Find Folder query until
            //no more subfolders are available.
            while (moreItems)
            {
                try
                {
                    // The search asks only for ids, so each kept folder is loaded below.
                    FindFoldersResults folderResults = contactsFolder.FindFolders(folderView);
                    // Subfolders of another type are passed over; any other error ends the loop
                    // in the catch, keeping the folders collected so far.
                    foreach (Microsoft.Exchange.WebServices.Data.ContactsFolder folder in folderResults.OfType<Microsoft.Exchange.WebServices.Data.ContactsFolder>())
                    {
                        // Load fetches the folder's standard properties, including DisplayName,
                        // which GetAllContacts compares with the requested folder name.
                        folder.Load();
                        folders.Add(folder);
                    }
                    // Update the offset if more items exist
                    if (folderResults.MoreAvailable) folderView.Offset += 100;
                    else moreItems = false; // Exit the loop if no more subfolders are avaible
                }
                catch (Exception ex)
                {
                    // Stopping here returns the root folder plus whichever subfolders were loaded
                    // before the error.
                    moreItems = false;
                }   // Do nothing, could not get info about folders
            }
            return folders;
        }

        #endregion Private Properties And Methods
    }
}
