// Stand-in for Docker Desktop's Docker.Core assembly, which cannot be had here: a logger that
// writes to standard output, a mediator, the Windows host's docker-users group and OS info, and
// empty services that the engines' constructors take.
namespace Docker.Core.Logging
{
}

namespace Docker.Core
{
    using System;
    using System.Collections.Generic;

    public interface ILogger
    {
        void Info(string message);

        void Error(string message);
    }

    public class Logger : ILogger
    {
        private readonly Type _type;

        public Logger(Type type)
        {
            _type = type;
        }

        public void Info(string message) => Console.WriteLine($"[Info] {_type.Name}: {message}");

        public void Error(string message) => Console.WriteLine($"[Error] {_type.Name}: {message}");
    }

    public class Mediator<T>
    {
        private readonly List<Action<T>> _subscribers = new List<Action<T>>();

        public void Subscribe(Action<T> subscriber) => _subscribers.Add(subscriber);

        public void Raise(T message) => _subscribers.ForEach(subscriber => subscriber(message));
    }

    // The Windows host: says yes, so that the WSL2 engine's stand-in can run.
    public interface IWindowsOsInfo { bool CanRunWSL2 { get; } }
    public class WindowsOsInfo : IWindowsOsInfo { public bool CanRunWSL2 => true; }

    public interface IComponentVersions { }
    public class ComponentVersions : IComponentVersions { }
    public class DynamicPaths { }
    public interface ICmd { }
    public class Cmd : ICmd { }
    public interface IVersion { }
    public class Version : IVersion { }
    public interface IDockerDaemonClient { }
    public class DockerDaemonClient : IDockerDaemonClient { }
    public interface IInfrastructureObjectScopeProvider { }
    public class InfrastructureObjectScopeProvider : IInfrastructureObjectScopeProvider { }
    public interface ISystemShutdownCancellationTokenSource { }
    public class SystemShutdownCancellationTokenSource : ISystemShutdownCancellationTokenSource { }
    public interface IChannel { }
    public class Channel : IChannel { public Channel(Cli.CommandLineOptions options, IComponentVersions versions) { } }
    public class WindowsPolicyHelper { }
}

namespace Docker.Core.IPC
{
    using System.Security.Principal;

    // The Windows group docker-users, which Mono cannot look up: a well-known SID.
    public interface IDockerUsersGroup { SecurityIdentifier Sid { get; } }
    public class DockerUsersGroup : IDockerUsersGroup { public SecurityIdentifier Sid { get; } = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null); }
}

namespace Docker.Core.Cli
{
    public interface ICliOptionsLoader { }
    public class CliOptionsLoader : ICliOptionsLoader { }
    public class CommandLineOptions { }
}

namespace Docker.Core.BackendAPI
{
    public interface IBackendAPIActions { }
    public class UnattendedBackendAPIActions : IBackendAPIActions { }
    public interface IBackendAPIPipeResolver { }
    public class BackendAPIPipeResolverWithNoVersionCheck : IBackendAPIPipeResolver { public BackendAPIPipeResolverWithNoVersionCheck(IVersion version, IBackendAPIActions actions, ICmd cmd) { } }
    public interface IServiceAPIClient { }
    public class ServiceAPIClient : IServiceAPIClient { public ServiceAPIClient(IBackendAPIPipeResolver pipeResolver) { } }
}

namespace Docker.Core.GoBackend
{
    public interface IGoBackendClient { }
    public class GoBackendClient : IGoBackendClient { }
    public interface ILifecycleClient { }
    public class LifecycleClient : ILifecycleClient { }
}
