// Stand-in for the Atol connector service, its client and its request models: keeps each fiscalization it accepts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Atol.Connector.App.Endpoints.Fiscalization.Advance.Models;
using Clients.AtolConnector.Models;

namespace Atol.Connector.App.Endpoints.Fiscalization.Advance.Models
{
    public class FiscaliztionAdvance
    {
        public string Source { get; set; }
        public string ExternalId { get; set; }
        public FiscalizationOrder Order { get; set; }
        public FiscalizationCustomer Customer { get; set; }
        public decimal Amount { get; set; }
        public string StoreDepartmentId { get; set; }
        public List<VatGroup> VatGroups { get; set; }
    }

    public class FiscalizationOrder
    {
        public string Number { get; set; }
        public DateTime Date { get; set; }
    }

    public class FiscalizationCustomer
    {
        public string Email { get; set; }
    }

    public class VatGroup
    {
        public int? VatPercent { get; set; }
        public decimal Amount { get; set; }
        public decimal VatSum { get; set; }
    }
}

namespace Clients.AtolConnector.Models
{
    public class CreateFiscalizationResponse
    {
        public HttpStatusCode StatusCode { get; set; }
    }
}

namespace Clients.AtolConnector.Clients
{
    public interface IAtolConnectorClient
    {
        CreateFiscalizationResponse CreateFiscalization(FiscaliztionAdvance fiscalization);
    }

    public class AtolConnectorClient : IAtolConnectorClient
    {
        public ConcurrentDictionary<string, FiscaliztionAdvance> Fiscalizations { get; } = new ConcurrentDictionary<string, FiscaliztionAdvance>();

        public CreateFiscalizationResponse CreateFiscalization(FiscaliztionAdvance fiscalization)
        {
            var accepted = Fiscalizations.TryAdd(fiscalization.ExternalId, fiscalization);
            return new CreateFiscalizationResponse { StatusCode = accepted ? HttpStatusCode.Accepted : HttpStatusCode.Conflict };
        }
    }
}
