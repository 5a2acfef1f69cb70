// Stand-in for the reporting engine's types that this library uses (its repository interface and
// data providers): only the members the library calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace evrilix.Reporting.Repository
{
    public interface IRepository : IDisposable
    {
        bool ContainsItem(string id);
        void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream);
        void DeleteItem(string id);
        IEnumerable<RepositoryItem> GetAllItems();
        RepositoryItem GetItem(string id);
        void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken);
        bool LockItem(string id);
        void UnlockItem(string id);
    }

    public class RepositoryItem
    {
        public RepositoryItem(string internalID, string descriptor, string type, DateTime lastModificationUTC)
        {
            InternalID = internalID;
            Descriptor = descriptor;
            Type = type;
            LastModificationUTC = lastModificationUTC;
        }

        public string InternalID { get; }
        public string Descriptor { get; }
        public string Type { get; }
        public DateTime LastModificationUTC { get; }
    }
}

namespace evrilix.Reporting.DataProviders
{
    public interface IDataProvider
    {
    }
}
