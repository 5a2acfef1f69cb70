/*
 * Adds an AsRepository extension that returns the same adapter as
 * GetIRepositoryForRepositorySession. That adapter disposes the session when it is disposed.
 */
using evrilix.Reporting.Repository;
using evrilix.ReportServer.ClientApi;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.Reporting.ReportServerIntegration
{
    public static class RepositorySessionExtensions
    {
        public static IRepository AsRepository(this RepositorySession repositorySession)
        {
            return IntegrationTools.GetIRepositoryForRepositorySession(repositorySession);
        }
    }
}
