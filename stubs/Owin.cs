// Stand-in for the Owin package, which is not served here: the builder keeps the Web API server.
namespace Owin
{
    using System.Web.Http;

    public interface IAppBuilder
    {
        HttpServer Server { get; set; }
    }

    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            // Unlike Web API's UseWebApi, which adds middleware to the pipeline, this only keeps
            // an HttpServer on the builder.
            builder.Server = new HttpServer(configuration);
            return builder;
        }
    }
}
