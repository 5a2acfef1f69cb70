/*
 * Checks the integration layer against an in-memory report server. It covers creating a data
 * source from a provider, undoing that when the provider cannot be serialized, and storing,
 * listing, loading, updating and deleting templates through the repository adapter. xUnit builds a
 * new class instance for each test, so each test gets its own empty server. Several tests open a
 * second session to show that items outlive the session that wrote them.
 */
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.ReportServerIntegration;
using evrilix.Reporting.Repository;
using evrilix.ReportServer.ClientApi;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace evrilix.Reporting.ReportServerIntegration.Tests
{
    public class IntegrationTests
    {
        class Provider : IDataProvider
        {
            public string Table { get; set; } = "Orders";
        }

        // A reference to itself makes the serializer fail.
        class CyclicProvider : IDataProvider
        {
            public CyclicProvider Self => this;
        }

        readonly InMemoryReportServer _server = new InMemoryReportServer();
        /// <summary>
        /// A fixed UTC time lets the round-tripped LastModificationUTC be compared exactly.
        /// </summary>
        static readonly DateTime Time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        /// <summary>
        /// Every item stored here gets type "List", the fixed time and null import user data.
        /// </summary>
        static void Store(IRepository repository, string id, string descriptor, Stream content)
        {
            repository.CreateOrUpdateItem(new RepositoryItem(id, descriptor, "List", Time), null, content);
        }

        static string Load(IRepository repository, string id)
        {
            using var destination = new MemoryStream();
            repository.LoadItem(id, destination, CancellationToken.None);
            return Encoding.UTF8.GetString(destination.ToArray());
        }

        static MemoryStream Bytes(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        [Fact]
        public async Task CreatesDataSourceWithSerializedProvider()
        {
            var dataSource = await IntegrationTools.CreateDataSourceFromDataProvider("Sales", new Provider(), _server);

            Assert.Equal("Sales", dataSource.Name);
            // The provider's only public property, serialized as JSON with its name kept as
            // written.
            Assert.Equal("{\"Table\":\"Orders\"}", _server.DataSourceConfigurations["Sales"]);
        }

        [Fact]
        public async Task FailedConfigurationDeletesDataSourceAndRethrows()
        {
            // System.Text.Json throws JsonException when it detects the object cycle.
            await Assert.ThrowsAsync<System.Text.Json.JsonException>(() => IntegrationTools.CreateDataSourceFromDataProvider("Sales", new CyclicProvider(), _server));

            // Empty means the data source made before configuring was removed again, not left
            // behind with a null configuration.
            Assert.Empty(_server.DataSourceConfigurations);
        }

        [Fact]
        public void StoresListsFindsLoadsAndUpdatesTemplates()
        {
            using (var repository = _server.OpenRepositorySession().AsRepository())
            {
                Store(repository, "a", "First", Bytes("one"));
                // A BufferedStream checks that content is read from a stream that is not a
                // MemoryStream.
                Store(repository, "b", "Second", new BufferedStream(Bytes("two")));
                // Storing id "a" again is expected to replace it, so there are still two ids, and
                // "a" reports the new descriptor and content.
                Store(repository, "a", "First again", Bytes("three"));
            }

            // This is a new session opened after the first was disposed, so what it finds must
            // have been kept by the server.
            var reopened = _server.OpenRepositorySession().AsRepository();
            // The ids are sorted because the listing order is not relied on.
            Assert.Equal(new[] { "a", "b" }, reopened.GetAllItems().Select(item => item.InternalID).OrderBy(id => id));
            Assert.True(reopened.ContainsItem("b"));
            var first = reopened.GetItem("a");
            Assert.Equal(("First again", "List", Time), (first.Descriptor, first.Type, first.LastModificationUTC));
            Assert.Equal("three", Load(reopened, "a"));
            Assert.Equal("two", Load(reopened, "b"));
        }

        [Fact]
        public void DeletesItemsAndHandlesUnknownIds()
        {
            var repository = _server.OpenRepositorySession().AsRepository();
            Store(repository, "a", "First", Bytes("one"));

            repository.DeleteItem("a");

            Assert.Empty(_server.OpenRepositorySession().AsRepository().GetAllItems());
            // An unknown id gives null from GetItem but an ArgumentException from LoadItem.
            Assert.Null(repository.GetItem("a"));
            Assert.Throws<ArgumentException>(() => Load(repository, "a"));
        }

        [Fact]
        public async Task DisposingRepositoryDisposesSession()
        {
            var session = _server.OpenRepositorySession();

            // The session itself is never disposed here, so the exception shows that disposing the
            // repository reached it.
            session.AsRepository().Dispose();

            await Assert.ThrowsAsync<ObjectDisposedException>(() => session.GetAllItemsAsync());
        }
    }
}
