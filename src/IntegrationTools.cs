/*
 * Creates a server data source whose configuration is serialized from a local data provider,
 * deleting it again if configuring fails. It also wraps a repository session in the repository
 * adapter.
 */
using evrilix.Reporting.DataProviders;
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;
using System;
using System.Threading.Tasks;

namespace evrilix.Reporting.ReportServerIntegration
{
    public static class IntegrationTools
    {
        public static async Task<DataSource> CreateDataSourceFromDataProvider(string dataSourceName, IDataProvider dataProvider, IReportServerClient client)
        {
            var ds = client.DataSources.NewDataSource(DataSourceTypes.DataProviderSerialization);
            ds.Name = dataSourceName;
            // The data source is saved before its configuration is opened. Anything thrown after
            // this point, including a failed cast of the configuration, leads to the deletion
            // below.
            await ds.CreateOrUpdateAsync();

            try
            {
                var config = await ds.OpenConfiguration();
                ((SerializedDataProviderConfiguration)config).InitializeFromDataProvider(dataProvider);
                await config.CreateOrUpdateAsync();
            }
            catch (Exception)
            {
                // roll back created data source on exception
                if (ds.IsCreatedOnServer)
                    await ds.DeleteAsync(forceDelete: true);
                // A bare throw rethrows the original exception with its stack trace after the
                // rollback.
                throw;
            }

            return ds;
        }

        public static Repository.IRepository GetIRepositoryForRepositorySession(RepositorySession repositorySession)
        {
            // The adapter takes ownership of the session and disposes it when the adapter itself
            // is disposed.
            return new ReportTemplateRepository(repositorySession);
        }
    }
}
