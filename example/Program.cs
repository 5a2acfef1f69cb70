// Runs each job of the library as a caller would, against the in-memory report server in stubs/.
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.ReportServerIntegration;
using evrilix.Reporting.Repository;
using evrilix.ReportServer.ClientApi;
using System;
using System.IO;
using System.Text;
using System.Threading;

var server = new InMemoryReportServer();
// As in the tests, the server keeps the JSON of the provider's public properties under the
// returned name, which the next line reads back.
var dataSource = await IntegrationTools.CreateDataSourceFromDataProvider("Sales", new SampleDataProvider(), server);
Console.WriteLine($"Data source {dataSource.Name}, stored on the server as {server.DataSourceConfigurations[dataSource.Name]}");

// Disposing the repository also disposes the session it wraps, so every repository call has to
// stay inside this block.
using (var repository = server.OpenRepositorySession().AsRepository())
{
    void Store(string id, string descriptor, string content)
    {
        // Each call passes null import user data and a fresh stream of the text's UTF-8 bytes.
        repository.CreateOrUpdateItem(new RepositoryItem(id, descriptor, "List", DateTime.UtcNow), null, new MemoryStream(Encoding.UTF8.GetBytes(content)));
        Console.WriteLine($"Stored {id}: {content}");
    }

    void List()
    {
        foreach (var item in repository.GetAllItems())
            Console.WriteLine($"  {item.InternalID}: {item.Descriptor}, {item.Type}, {item.LastModificationUTC:u}");
    }

    Store("invoice", "Invoice", "invoice layout v1");
    Store("orders", "Order list", "order list layout");
    // The same id again replaces the first invoice, so the listing shows two items and the load
    // returns "invoice layout v2".
    Store("invoice", "Invoice", "invoice layout v2");
    Console.WriteLine("Items:");
    List();
    using var loaded = new MemoryStream();
    repository.LoadItem("invoice", loaded, CancellationToken.None);
    Console.WriteLine($"Loaded invoice: {Encoding.UTF8.GetString(loaded.ToArray())}");
    // After this delete, the listing shows only the invoice.
    repository.DeleteItem("orders");
    Console.WriteLine("Deleted orders; items:");
    List();
}
Console.WriteLine("Repository disposed");

class SampleDataProvider : IDataProvider
{
    public string ConnectionString { get; set; } = "Server=localhost;Database=Sales";
    public string Table { get; set; } = "Orders";
}
