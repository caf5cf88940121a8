/*
 * Declares a provider that creates, looks up, checks, lists, saves and deletes IContactStore
 * instances, naming stores by string.
 */
using System.Collections.Generic;

namespace ContactStoreProvider
{
    /// <summary>
    /// Contact Store Provider.
    /// </summary>
    public interface IContactStoreProvider
    {
        IContactStore Create(IContactStore contactStore);
        void Delete(string contactStoreName);
        bool Exists(string contactStoreName);
        IContactStore Get(string contactStoreName);
        List<string> GetContactStoreNames();
        List<IContactStore> List();
        /// <summary>
        /// Name has only a getter in this interface.
        /// </summary>
        string Name { get; }
        void Save(IContactStore contactStore);
    }
}
