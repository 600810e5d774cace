/*
 * Passes each request on to the inner handler, then stamps the configured name onto the response's
 * Server header.
 */
namespace Docker.Backend.HttpAPI
{
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    public class Server : DelegatingHandler
    {
        private readonly string _name;

        public Server(string name)
        {
            _name = name;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            // ParseAdd throws FormatException when the name is not a valid product token.
            response.Headers.Server.ParseAdd(_name);
            return response;
        }
    }
}
