/*
 * Presents a server repository session through the synchronous reporting IRepository interface.
 * The first call that needs item metadata fetches every item once into a dictionary keyed by item
 * ID. Later reads are answered from that cache. Writes and deletes go to the server first and only
 * then update the cache. Each async client call runs through Task.Run and is waited on
 * synchronously. Locking does nothing.
 */
using evrilix.Reporting.Repository;
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace evrilix.Reporting.ReportServerIntegration
{
    class ReportTemplateRepository : IRepository
    {
        readonly Dictionary<string, TemplateRepositoryItem> _items = new Dictionary<string, TemplateRepositoryItem>();
        readonly RepositorySession _repositoryProxy;
        /// <summary>
        /// Set only after a complete load. If fetching or adding throws, it stays false and the
        /// next call reloads from scratch.
        /// </summary>
        bool _hasLoadedItems;

        public ReportTemplateRepository(RepositorySession serverRepository)
        {
            _repositoryProxy = serverRepository;
        }

        private void EnsureHasLoadedItems()
        {
            if (_hasLoadedItems)
                return;

            // Clearing discards items that a failed earlier load may have added before it stopped.
            _items.Clear();
            foreach (var item in Task.Run(() => _repositoryProxy.GetAllItemsAsync()).GetAwaiter().GetResult())
            {
                // Add throws on a duplicate ItemId, which aborts the load.
                _items.Add(item.ItemId, item);
            }

            _hasLoadedItems = true;
        }

        public bool ContainsItem(string id)
        {
            EnsureHasLoadedItems();
            return _items.ContainsKey(id);
        }

        public void CreateOrUpdateItem(RepositoryItem itemFromLL, string importUserData, Stream sourceStream)
        {
            TemplateRepositoryItem itemToUpdate;

            EnsureHasLoadedItems();
            if (_items.ContainsKey(itemFromLL.InternalID))
            {
                itemToUpdate = _items[itemFromLL.InternalID];
            }
            else
            {
                // A new item is not cached yet and stays out of the cache if its save fails.
                itemToUpdate = _repositoryProxy.NewItem(itemFromLL.InternalID, itemFromLL.Type);
            }

            itemToUpdate.Descriptor = itemFromLL.Descriptor;
            itemToUpdate.LastModificationUtc = itemFromLL.LastModificationUTC;

            byte[] content = null;
            // ToArray returns the whole MemoryStream regardless of its Position. Any other stream
            // is copied only from its current position to the end.
            if (sourceStream is MemoryStream ms)
            {
                content = ms.ToArray();
            }
            else
            {
                using var destinationStream = new MemoryStream();
                sourceStream.CopyTo(destinationStream);
                content = destinationStream.ToArray();
            }

            Task.Run(() => itemToUpdate.SavePropertiesAndContentAsync(content)).GetAwaiter().GetResult();
            // Cached only after the save succeeds, so a failed save leaves no new item behind.
            _items[itemToUpdate.ItemId] = itemToUpdate;
        }

        public void DeleteItem(string id)
        {
            TemplateRepositoryItem item;
            EnsureHasLoadedItems();
            if (_items.TryGetValue(id, out item))
            {
                Task.Run(() => _repositoryProxy.DeleteItemAsync(item)).GetAwaiter().GetResult();
                // The item leaves the cache only after the server delete completes, so a failed
                // delete leaves the cache unchanged.
                _items.Remove(id);
            }
        }

        public IEnumerable<RepositoryItem> GetAllItems()
        {
            EnsureHasLoadedItems();
            // The query is lazy and reads the cache on each enumeration, building fresh wrappers.
            // Changes made to the returned items never reach the cache.
            return _items.Values.Select(item => new RepositoryItemWrapper(item));
        }

        public RepositoryItem GetItem(string id)
        {
            EnsureHasLoadedItems();
            if (_items.TryGetValue(id, out var item))
            {
                return new RepositoryItemWrapper(item);
            }

            // An unknown ID gives null here, whereas LoadItem throws for it.
            return null;
        }

        public void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
        {
            TemplateRepositoryItem item;
            EnsureHasLoadedItems();
            if (_items.TryGetValue(id, out item))
            {
                using var contentStream = Task.Run(() => item.GetContentStreamAsync()).GetAwaiter().GetResult();
                contentStream.CopyTo(destinationStream);
                return;
            }

            throw new ArgumentException("The specified repository item ID does not exist.");
        }

        public bool LockItem(string id)
        {
            // Always reports success without contacting the server.
            return true;
        }

        public void UnlockItem(string id)
        {
        }

        public void Dispose()
        {
            // This disposes the session passed to the constructor, so callers must not use that
            // session afterwards.
            _repositoryProxy.Dispose();
        }
    }
}
