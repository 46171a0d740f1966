// Stand-in for SailPlay's API v2: an HttpListener on the prefix its starter gives, answering promocodes/search/ from the promocodes it holds.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace SailPlay.Api
{
    public class Promocode
    {
        public string Number { get; set; }
        public string UserPhone { get; set; }
        public DateTime? DateOfUse { get; set; }
    }

    public class SailPlayApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Promocode[] _promocodes;

        public SailPlayApiServer(string prefix, params Promocode[] promocodes)
        {
            _promocodes = promocodes;
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var query = context.Request.QueryString;
                // Only number and user_phone filter the answer here; token and store_department_id
                // are ignored, whereas SailPlay's API checks the token.
                var found = _promocodes
                    .Where(x => x.Number == query["number"] && (query["user_phone"] == null || x.UserPhone == query["user_phone"]))
                    .Select(x => new JObject { ["number"] = x.Number, ["date_of_use"] = x.DateOfUse })
                    .ToList();
                var answer = found.Any() && context.Request.Url.AbsolutePath.EndsWith("/promocodes/search/")
                    ? new JObject { ["status"] = "ok", ["promocodes"] = new JArray(found) }
                    : new JObject { ["status"] = "error", ["message"] = "Promocode not found" };
                var body = Encoding.UTF8.GetBytes(answer.ToString());
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
