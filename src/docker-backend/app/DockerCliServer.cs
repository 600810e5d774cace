/*
 * Hosts an HTTP Web API over a named pipe so command-line callers can start and stop a container
 * engine and push daemon state into it. Start builds the pipe's access rules and an OWIN pipeline
 * whose Web API configuration comes from GetConfiguration. When the caller passes
 * HttpCliControllerActivator, each request gets a new BackendCliApiController that copies the
 * engine reference from one prototype controller, so all requests share a single EngineCli. The
 * controller actions forward to that EngineCli, and the stop action ends the process.
 */
namespace Docker.Cli
{
    using System;
    using System.Net.Http.Formatting;
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Web.Http;
    using System.Web.Http.Dispatcher;
    using System.Web.Http.ExceptionHandling;
    using System.Web.Http.Routing;
    using Docker.ApiServices.StateMachines;
    using Docker.Backend;
    using Docker.Backend.HttpAPI;
    using Docker.Core;
    using Docker.Core.IPC;
    using Docker.Core.Logging;
    using HttpOverStream;
    using HttpOverStream.NamedPipe;
    using HttpOverStream.Server.Owin;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Owin;

    public static class BackendCliServer
    {
        private static readonly ILogger _logger = new Logger(typeof(BackendCliServer));

        public static IDisposable Start(
            string pipeName,
            IDockerUsersGroup dockerUsersGroup,
            IHttpControllerActivator serviceActivator = null)
        {
            // GetConfiguration runs whenever the host invokes this delegate, not at the moment
            // Start is called.
            Action<IAppBuilder> startup = appBuilder => { appBuilder.UseWebApi(GetConfiguration(serviceActivator)); };

            // The pipe's security descriptor gets two allow rules, one for the docker users group
            // SID and one for the account running this process, and both grant full control.
            var security = new PipeSecurity();

            var dockerUsersRule = new PipeAccessRule(dockerUsersGroup.Sid, PipeAccessRights.FullControl, AccessControlType.Allow);
            security.AddAccessRule(dockerUsersRule);

            var currentUserRule = new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow);
            security.AddAccessRule(currentUserRule);

            return CustomListenerHost
                .Start(startup, new NamedPipeListener(pipeName, null, security));
        }

        private static HttpConfiguration GetConfiguration(IHttpControllerActivator serviceActivator)
        {
            var configuration = new HttpConfiguration();
            configuration.MapHttpAttributeRoutes();
            // Attribute routes such as enginecli/start are mapped first, and the conventional
            // {controller}/{id} route with an optional id is registered after them.
            configuration.Routes.MapHttpRoute(
                name: "WebApi",
                routeTemplate: "{controller}/{id}",
                defaults: new { id = RouteParameter.Optional });

            // JSON uses camel-cased property names and Json.NET instead of the DataContract
            // serializer, so the JsonRequired and JsonProperty attributes on IPCStreamEvent take
            // effect.
            configuration.Formatters.JsonFormatter.SerializerSettings.ContractResolver =
                new CamelCasePropertyNamesContractResolver();
            configuration.Formatters.JsonFormatter.UseDataContractJsonSerializer = false;
            configuration.Services.Replace(typeof(IExceptionHandler),
                new HttpServerExceptionSerializer());
            // With no activator given, Web API's default controller activator stays in place.
            if (serviceActivator != null)
            {
                configuration.Services.Replace(typeof(IHttpControllerActivator), serviceActivator);
            }

            configuration.MessageHandlers.Add(new Server("DockerCLI"));

            return configuration;
        }
    }

    class HttpCliControllerActivator : IHttpControllerActivator
    {
        private static readonly ILogger _logger = new Logger(typeof(HttpCliControllerActivator));
        private readonly BackendCliApiController _dockerCliController;

        public HttpCliControllerActivator(BackendCliApiController dockerCliController)
        {
            _dockerCliController = dockerCliController;
        }

        public System.Web.Http.Controllers.IHttpController Create(
            System.Net.Http.HttpRequestMessage request,
            System.Web.Http.Controllers.HttpControllerDescriptor controllerDescriptor,
            Type controllerType)
        {
            // The descriptor and controllerType are ignored, so whatever controller the route
            // picked, a new BackendCliApiController is returned. It is built by the copy
            // constructor and reuses the prototype's EngineCli.
            return new BackendCliApiController(_dockerCliController);
        }
    }

    public class BackendCliApiController : PingController
    {
        private readonly EngineCli _engine;
        private static readonly ILogger _logger = new Logger(typeof(BackendCliApiController));

        /// <summary>
        /// This copy constructor is used by the activator. Only the engine reference is copied, so
        /// all engine state lives in the one shared EngineCli.
        /// </summary>
        public BackendCliApiController(BackendCliApiController dc)
        {
            _engine = dc._engine;
        }

        public BackendCliApiController(EngineType type)
        {
            _engine = new EngineCli(type);
        }

        [HttpPost, Route("enginecli/start")]
        public void StartEngine()
        {
            try
            {
                _engine.Start();
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to start: {e}");
                // Rethrowing after logging lets the failure continue into Web API's exception
                // handling, which GetConfiguration replaced with HttpServerExceptionSerializer.
                throw;
            }
        }

        [HttpPost, Route("enginecli/stop")]
        public void StopEngine()
        {
            try
            {
                _engine.Stop();
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to stop: {e}");
                // Both paths end the process. The exit code is 1 if EngineCli.Stop threw and 0
                // otherwise, including when Stop returned early because the engine was neither
                // running nor starting.
                Environment.Exit(1);
            }

            Environment.Exit(0);
        }

        [HttpPost, Route("docker/state")]
        public void SetState(IPCStreamEvent e)
        {
            _logger.Info("received docker event: " + e.Status);
            // The mode is always linux; only Status from the request body reaches
            // EngineCli.SetState.
            _engine.SetState(new ApiServices.EngineStatus.EngineStateNotification
            {
                State = e.Status,
                Mode = "linux",
            });
        }

        public struct IPCStreamEvent
        {
            /// <summary>
            /// Json.NET rejects a body without a status property because of JsonRequired.
            /// </summary>
            [JsonRequired, JsonProperty("status")]
            public string Status;
        }
    }
}
