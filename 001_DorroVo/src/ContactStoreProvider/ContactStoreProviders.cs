/*
 * Two providers map address-book names to folders under the user's roaming application data. The
 * local provider keeps each book's files in its own folder and recognises a book by
 * ContactStore.xml there. The remote provider keeps only RemoteLocationMap.xml in that folder and
 * loads the book from the path the map names. Both share the listing, existence and delete logic
 * and differ only in the marker file and in how Create and Get reach the store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContactStoreProvider
{
    /// <summary>
    /// Address books kept under %APPDATA%\Print2Fax\AddressBook, a folder each named after the book.
    /// </summary>
    public class LocalContactStoreProvider : IContactStoreProvider
    {
        public virtual string Name { get { return "Local"; } }

        protected static string RootPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Print2Fax", "AddressBook"); }
        }

        /// <summary>
        /// The file in a book's folder that marks the book as this provider's.
        /// </summary>
        protected virtual string MarkerFileName { get { return LocalContactStore.StoreFileName; } }

        /// <summary>
        /// Expects a LocalContactStore whose Name is set; the cast throws InvalidCastException for
        /// any other IContactStore. Save creates the folder and both XML files.
        /// </summary>
        public virtual IContactStore Create(IContactStore contactStore)
        {
            var store = (LocalContactStore)contactStore;
            store.SetLocation(Path.Combine(RootPath, store.Name));
            store.Save();
            return store;
        }

        /// <summary>
        /// The whole folder is removed only when it holds the marker file. For the remote provider
        /// that is the alias folder alone, so the shared folder's files stay.
        /// </summary>
        public void Delete(string contactStoreName)
        {
            string folder = Path.Combine(RootPath, contactStoreName);
            if (Exists(contactStoreName))
            {
                Directory.Delete(folder, true);
            }
        }

        public bool Exists(string contactStoreName)
        {
            // The empty check keeps a null name away from Path.Combine, which would throw, and
            // keeps an empty name from testing the root folder itself.
            return !string.IsNullOrEmpty(contactStoreName) && File.Exists(Path.Combine(RootPath, contactStoreName, MarkerFileName));
        }

        public virtual IContactStore Get(string contactStoreName)
        {
            return LocalContactStore.Load(Path.Combine(RootPath, contactStoreName));
        }

        public List<string> GetContactStoreNames()
        {
            if (!Directory.Exists(RootPath))
            {
                return new List<string>();
            }
            // Only subfolders that hold this provider's marker file count, so each provider lists
            // just its own books, sorted with the default string comparer. A missing root gives an
            // empty list instead of DirectoryNotFoundException.
            return Directory.GetDirectories(RootPath).Select(Path.GetFileName).Where(Exists).OrderBy(n => n).ToList();
        }

        public List<IContactStore> List()
        {
            return GetContactStoreNames().Select(Get).ToList();
        }

        public void Save(IContactStore contactStore)
        {
            ((LocalContactStore)contactStore).Save();
        }
    }

    /// <summary>
    /// Address books kept in a shared folder. Each has a folder under %APPDATA%\Print2Fax\AddressBook
    /// whose RemoteLocationMap.xml names the shared folder that holds the book's files.
    /// </summary>
    public class RemoteContactStoreProvider : LocalContactStoreProvider
    {
        public const string MapFileName = "RemoteLocationMap.xml";

        public override string Name { get { return "Remote"; } }

        protected override string MarkerFileName { get { return MapFileName; } }

        /// <summary>
        /// Expects the store's location to be set to the shared folder already. If no
        /// ContactStore.xml is there yet, the store is saved to create it; otherwise the existing
        /// shared files are left as they are and only linked.
        /// </summary>
        public override IContactStore Create(IContactStore contactStore)
        {
            var store = (LocalContactStore)contactStore;
            if (!File.Exists(Path.Combine(store.GetLocation(), LocalContactStore.StoreFileName)))
            {
                store.Save();
            }
            // The alias folder under the root carries the book's name, so GetContactStoreNames
            // finds it through its map file.
            string aliasFolder = Path.Combine(RootPath, store.Name);
            Directory.CreateDirectory(aliasFolder);
            LocalContactStore.Write(Path.Combine(aliasFolder, MapFileName), new RemoteLocationMap { ContactStoreLocation = store.GetLocation() });
            return store;
        }

        /// <summary>
        /// A missing map file makes File.Open throw. Load then reads ContactStore.xml from the
        /// mapped folder, which must be reachable at that moment.
        /// </summary>
        public override IContactStore Get(string contactStoreName)
        {
            RemoteLocationMap map = LocalContactStore.Read<RemoteLocationMap>(Path.Combine(RootPath, contactStoreName, MapFileName));
            return LocalContactStore.Load(map.ContactStoreLocation);
        }
    }

    /// <summary>
    /// The contents of RemoteLocationMap.xml.
    /// </summary>
    public class RemoteLocationMap
    {
        public string ContactStoreLocation { get; set; }
    }
}
