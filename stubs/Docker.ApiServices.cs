// Stand-in for Docker Desktop's Docker.ApiServices assembly, which cannot be had here: the engine
// states and the Linux daemon's status messages, and empty services that the engines take.
namespace Docker.ApiServices
{
    using Docker.Core.GoBackend;

    // Nothing to load without Docker Desktop's Go back end.
    public class SettingsLoader
    {
        public SettingsLoader(IGoBackendClient backendClient)
        {
        }

        public void Initialize()
        {
        }
    }
}

namespace Docker.ApiServices.StateMachines
{
    public enum EngineType
    {
        Windows,
        LinuxHyperV,
        WSL2,
    }

    public enum EngineState
    {
        Stopped,
        Starting,
        Running,
        Stopping,
        Error,
    }
}

namespace Docker.ApiServices.EngineStatus
{
    public enum ContainerEngineStatus
    {
        EngineRunning,
        EngineError,
    }

    public class EngineStateNotification
    {
        public string State { get; set; }

        public string Mode { get; set; }
    }
}

namespace Docker.ApiServices.Services
{
    using Docker.ApiServices.EngineStatus;

    public class DaemonStatusReceivedFromLinux
    {
        public DaemonStatusReceivedFromLinux(ContainerEngineStatus status)
        {
            Status = status;
        }

        public ContainerEngineStatus Status { get; }
    }
}

namespace Docker.ApiServices.Notifications
{
    public interface ISystrayNotifications { }
    public class NoOpSystrayNotifications : ISystrayNotifications { }
}

namespace Docker.ApiServices.Kubernetes
{
    public class KubernetesStateNotification { }
}

namespace Docker.ApiServices.Services.SettingsServices
{
    public class WslIntegrationSettingsChanged { }
}

namespace Docker.ApiServices.DaemonConfig
{
    using Docker.Core.GoBackend;

    public interface IDaemonConfigLoader { }
    public class DaemonConfigLoader : IDaemonConfigLoader { public DaemonConfigLoader(IGoBackendClient backendClient) { } }
}

namespace Docker.ApiServices.UserPrompts
{
    public interface IWSLIntegrationPrompt { }
    public class NoOpWSLIntegrationPrompt : IWSLIntegrationPrompt { }
}

namespace Docker.ApiServices.WSL2
{
    using Docker.ApiServices.Kubernetes;
    using Docker.ApiServices.Services.SettingsServices;
    using Docker.ApiServices.UserPrompts;
    using Docker.Core;
    using Docker.Core.Cli;
    using Docker.Engines.WSL2;

    public class DefaultWSLDistroChanged { }
    public interface IWslIntegrationService { }

    public class WslIntegrationService : IWslIntegrationService
    {
        public WslIntegrationService(
            ICmd cmd,
            SettingsLoader settingsLoader,
            DynamicPaths dynamicPaths,
            WslDistroInfoProvider distroInfoProvider,
            Mediator<WslIntegrationSettingsChanged> wslIntegrationSettingsChangedMediator,
            Mediator<KubernetesStateNotification> kubernetesStateMediator,
            Mediator<DefaultWSLDistroChanged> defaultDistroMediator,
            IWSLIntegrationPrompt wslIntegrationPrompt,
            ICliOptionsLoader cliOptionsLoader,
            ISystemShutdownCancellationTokenSource systemShutdownCancellationTokenSource)
        {
        }
    }
}
