/*
 * Reads people from Active Directory in two ways: members of a named group through the
 * account-management API, and a global address list through an LDAP search rooted at the current
 * domain. DomainManager fills the static domain properties, and GetGlobalAddressList runs it first
 * because DomainPath is built from DomainName. These properties and RootPath are shared static
 * state, overwritten on every address-list call.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Text;

namespace DorroVo
{
    public static class GlobalAddressProvider
    {
        #region Properties

        public static string DomainControllerName { get; private set; }
        public static string ComputerName { get; private set; }
        public static string DomainName { get; private set; }
        /// <summary>
        /// Turns each dot-separated label of DomainName into a DC component; for example
        /// "corp.local" becomes "DC=corp,DC=local".
        /// </summary>
        public static string DomainPath
        {
            get
            {
                bool first = true;
                StringBuilder adDomainPath = new StringBuilder(200);

                string[] dcParts = DomainName.Split('.');
                foreach (string dcPart in dcParts)
                {
                    if (first)
                    {
                        adDomainPath.Append("DC=");
                        first = false;
                    }
                    else
                    {
                        adDomainPath.Append(",DC=");
                    }

                    adDomainPath.Append(dcPart);
                }
                return adDomainPath.ToString();
            }
        }

        #endregion Properties

        public static string RootPath;

        #region DomainManage

        /// <summary>
        /// Keeps only the first label of the PDC emulator's host name; for example "dc1.corp.local"
        /// gives "dc1". Exceptions propagate to the caller, and the finally block releases the
        /// domain objects either way.
        /// </summary>
        private static void DomainManager()
        {
            Domain domain = null;
            DomainController pdc = null;

            try
            {
                domain = Domain.GetCurrentDomain();
                DomainName = domain.Name;

                pdc = domain.PdcRoleOwner;
                DomainControllerName = pdc.Name.Split('.')[0];

                ComputerName = System.Environment.MachineName;
            }
            finally
            {
                if (null != domain)
                {
                    domain.Dispose();
                }

                if (null != pdc)
                {
                    pdc.Dispose();
                }
            }
        }

        #endregion Domain Manager

        /// <summary>
        /// Returns an empty array when no group matches groupName. A missing company or fax
        /// attribute yields an empty string.
        /// </summary>
        public static Address[] GetMembers(string groupName)
        {
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain))
            using (GroupPrincipal gp = GroupPrincipal.FindByIdentity(context, groupName))
            {
                List<Address> addressList = new List<Address>();
                if (gp != null)
                {
                    using (PrincipalSearchResult<Principal> members = gp.GetMembers())
                    {
                        foreach (Principal p in members)
                        {
                            Address address = new Address(p.Guid.ToString(), p.Name, p.GetCompany().ToString(), p.GetFaxNumber().ToString());
                            addressList.Add(address);
                        }
                    }
                }
                return addressList.ToArray();
            }
        }

        /// <summary>
        /// company property.
        /// </summary>
        /// <param name="principal">The Principal Object.</param>
        public static string GetCompany(this Principal principal)
        {
            return GetProperty(principal, "company");
        }

        /// <summary>
        /// Reads a directory property.
        /// </summary>
        /// <param name="principal">The Principal Object.</param>
        public static string GetProperty(this Principal principal, string property)
        {
            DirectoryEntry directoryEntry = principal.GetUnderlyingObject() as DirectoryEntry;
            if (directoryEntry.Properties.Contains(property))
            {
                return directoryEntry.Properties[property].Value.ToString(); ;
            }

            return string.Empty;
        }

        public static string GetFaxNumber(this Principal principal)
        {
            return GetProperty(principal, "facsimileTelephoneNumber");
        }

        /// <summary>
        /// Domain discovery failure is reported through logMessage with a null result, while errors
        /// during the LDAP bind or search are not caught here.
        /// </summary>
        public static Address[] GetGlobalAddressList(string email, string password, ref string logMessage, string attributeData)
        {
            try
            {
                DomainManager();
            }
            catch (Exception)
            {
                logMessage = "Server cannot be connected, please try again. Either network is down or wrong credentials entered or your system is not in domain with your organization server";
                return null;
            }
            using (DirectorySearcher search = new DirectorySearcher())
            {
                RootPath = "LDAP://" + DomainPath;
                DirectoryEntry parser = new DirectoryEntry(RootPath, email, password, AuthenticationTypes.Secure);
                using (DirectorySearcher searcher = new DirectorySearcher(parser))
                using (parser)
                {                    
                    // For any other attributeData the searcher keeps its default filter, which
                    // matches every object class.
                    if (attributeData == "contact")
                    {
                        searcher.Filter = "(&(objectCategory = person)(objectClass = contact))";
                    }

                    searcher.PropertiesToLoad.Add("cn");
                    searcher.PropertiesToLoad.Add("telephoneNumber");

                    // Results carry attribute names without values; each Address instead reads
                    // from the bound entry returned by GetDirectoryEntry.
                    searcher.PropertyNamesOnly = true;
                    searcher.SearchScope = SearchScope.Subtree;
                    // Entries come back ordered ascending by common name.
                    searcher.Sort.Direction = SortDirection.Ascending;
                    searcher.Sort.PropertyName = "cn";

                    using (SearchResultCollection results = searcher.FindAll())
                    {
                        // ToArray materialises every Address before the result collection is
                        // disposed at the end of the using block.
                        return results.Cast<SearchResult>().Select(r => new Address(r.GetDirectoryEntry())).ToArray();
                    }
                }
            }
        }
    }
}
