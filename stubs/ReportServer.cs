// Stand-in for the report server's client API: the server is kept in memory (InMemoryReportServer),
// and only the members that this library calls are here.
using evrilix.Reporting.DataProviders;
using evrilix.ReportServer.ClientApi.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi
{
    public interface IReportServerClient
    {
        DataSources DataSources { get; }
    }

    public class InMemoryReportServer : IReportServerClient
    {
        // Data source name -> its stored configuration (null until one is stored).
        internal readonly Dictionary<string, string> DataSourceStore = new Dictionary<string, string>();
        internal readonly Dictionary<string, TemplateRepositoryItem> Items = new Dictionary<string, TemplateRepositoryItem>();

        public InMemoryReportServer()
        {
            DataSources = new DataSources(this);
        }

        public DataSources DataSources { get; }

        public IReadOnlyDictionary<string, string> DataSourceConfigurations => DataSourceStore;

        public RepositorySession OpenRepositorySession()
        {
            return new RepositorySession(this);
        }
    }

    public class RepositorySession : IDisposable
    {
        readonly InMemoryReportServer _server;
        bool _disposed;

        internal RepositorySession(InMemoryReportServer server)
        {
            _server = server;
        }

        internal Dictionary<string, TemplateRepositoryItem> Items
        {
            get
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                return _server.Items;
            }
        }

        public Task<IEnumerable<TemplateRepositoryItem>> GetAllItemsAsync()
        {
            return Task.FromResult<IEnumerable<TemplateRepositoryItem>>(Items.Values.Select(item => item.CopyFor(this)).ToList());
        }

        public TemplateRepositoryItem NewItem(string id, string type)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return new TemplateRepositoryItem(this, id, type);
        }

        public Task DeleteItemAsync(TemplateRepositoryItem item)
        {
            Items.Remove(item.ItemId);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

namespace evrilix.ReportServer.ClientApi.Objects
{
    public enum DataSourceTypes
    {
        DataProviderSerialization
    }

    public class DataSources
    {
        readonly InMemoryReportServer _server;

        internal DataSources(InMemoryReportServer server)
        {
            _server = server;
        }

        // DataProviderSerialization is the only type here, so the type picks nothing yet.
        public DataSource NewDataSource(DataSourceTypes type)
        {
            return new DataSource(_server);
        }
    }

    public class DataSource
    {
        internal readonly InMemoryReportServer Server;

        internal DataSource(InMemoryReportServer server)
        {
            Server = server;
        }

        public string Name { get; set; }

        public bool IsCreatedOnServer { get; private set; }

        public Task CreateOrUpdateAsync()
        {
            Server.DataSourceStore.TryAdd(Name, null);
            IsCreatedOnServer = true;
            return Task.CompletedTask;
        }

        public Task<SerializedDataProviderConfiguration> OpenConfiguration()
        {
            if (!IsCreatedOnServer)
                throw new InvalidOperationException("The data source must be created on the server first.");
            return Task.FromResult(new SerializedDataProviderConfiguration(this));
        }

        // Nothing on this server depends on a data source, so a forced delete is a plain one.
        public Task DeleteAsync(bool forceDelete)
        {
            Server.DataSourceStore.Remove(Name);
            IsCreatedOnServer = false;
            return Task.CompletedTask;
        }
    }

    public class SerializedDataProviderConfiguration
    {
        readonly DataSource _dataSource;
        string _serializedProvider;

        internal SerializedDataProviderConfiguration(DataSource dataSource)
        {
            _dataSource = dataSource;
        }

        public void InitializeFromDataProvider(IDataProvider dataProvider)
        {
            _serializedProvider = JsonSerializer.Serialize(dataProvider, dataProvider.GetType());
        }

        public Task CreateOrUpdateAsync()
        {
            _dataSource.Server.DataSourceStore[_dataSource.Name] = _serializedProvider;
            return Task.CompletedTask;
        }
    }

    public class TemplateRepositoryItem
    {
        RepositorySession _session;
        byte[] _content;

        internal TemplateRepositoryItem(RepositorySession session, string itemId, string type)
        {
            _session = session;
            ItemId = itemId;
            Type = type;
        }

        public string ItemId { get; }
        public string Type { get; }
        public string Descriptor { get; set; }
        public DateTime LastModificationUtc { get; set; }

        internal TemplateRepositoryItem CopyFor(RepositorySession session)
        {
            var copy = (TemplateRepositoryItem)MemberwiseClone();
            copy._session = session;
            return copy;
        }

        public Task SavePropertiesAndContentAsync(byte[] content)
        {
            _content = content;
            _session.Items[ItemId] = CopyFor(null);
            return Task.CompletedTask;
        }

        public Task<Stream> GetContentStreamAsync()
        {
            return Task.FromResult<Stream>(new MemoryStream(_session.Items[ItemId]._content, false));
        }
    }
}
