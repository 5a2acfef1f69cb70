/*
 * Converts a server template item into a reporting RepositoryItem by copying its ID, descriptor,
 * type and UTC modification time.
 */
using evrilix.ReportServer.ClientApi.Objects;
using System;

namespace evrilix.Reporting.ReportServerIntegration
{
    class RepositoryItemWrapper : Reporting.Repository.RepositoryItem
    {
        public RepositoryItemWrapper(TemplateRepositoryItem serverItem) : base(serverItem.ItemId, serverItem.Descriptor, serverItem.Type, serverItem.LastModificationUtc)
        {
        }
    }
}
