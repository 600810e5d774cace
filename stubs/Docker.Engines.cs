// Stand-in for Docker Desktop's Docker.Engines assembly: the engines themselves need Windows,
// Hyper-V, WSL2 and VPNKit, which cannot be had here. Each engine logs that it started or stopped;
// LinuxkitDaemonStartup logs each status that the Linux daemon reports.
namespace Docker.Engines
{
    using System.Threading;
    using System.Threading.Tasks;
    using Docker.ApiServices;
    using Docker.ApiServices.DaemonConfig;
    using Docker.ApiServices.Services;
    using Docker.ApiServices.StateMachines;
    using Docker.Core;
    using Docker.Core.BackendAPI;
    using Docker.Core.GoBackend;
    using Docker.Engines.ManagedProcesses;

    public interface IContainerEngine
    {
        EngineType Type { get; }

        Task DoStartAsync(CancellationToken cancellationToken);

        Task DoStopAsync(CancellationToken cancellationToken);
    }

    public abstract class ContainerEngine : IContainerEngine
    {
        private readonly ILogger _logger;

        protected ContainerEngine(EngineType type)
        {
            Type = type;
            _logger = new Logger(GetType());
        }

        public EngineType Type { get; }

        public Task DoStartAsync(CancellationToken cancellationToken)
        {
            _logger.Info($"{Type} engine started");
            return Task.CompletedTask;
        }

        public Task DoStopAsync(CancellationToken cancellationToken)
        {
            _logger.Info($"{Type} engine stopped");
            return Task.CompletedTask;
        }
    }

    public class WindowsContainersEngine : ContainerEngine
    {
        public WindowsContainersEngine(
            WindowsPolicyHelper windowsPolicyHelper,
            IDaemonConfigLoader daemonConfigLoader,
            SettingsLoader settingsLoader,
            IDockerDaemonChecker daemonChecker,
            IVpnKit vpnkit,
            IProxyProcess proxyProcess,
            IServiceAPIClient serviceAPIClient,
            IGoBackendClient backendClient)
            : base(EngineType.Windows)
        {
        }
    }

    public class LinuxHyperVEngine : ContainerEngine
    {
        public LinuxHyperVEngine(
            IServiceAPIClient serviceAPIClient,
            IVpnKitBridge vpnkitBridge,
            SettingsLoader settingsLoader,
            IVpnKit vpnkit,
            IProxyProcess proxyProcess,
            IDockerCliAPIServer dockerCliApiServer,
            ILifecycleClient lifecycleClient,
            ILinuxkitDaemonStartup linuxkitDaemonStartup,
            IWindowsOsInfo osInfo,
            IGoBackendClient backendClient,
            IDaemonConfigLoader daemonConfigLoader)
            : base(EngineType.LinuxHyperV)
        {
        }
    }

    public interface ILinuxkitDaemonStartup { }

    public class LinuxkitDaemonStartup : ILinuxkitDaemonStartup
    {
        private readonly ILogger _logger = new Logger(typeof(LinuxkitDaemonStartup));

        public LinuxkitDaemonStartup(
            Mediator<DaemonStatusReceivedFromLinux> statusFromLinux,
            ILifecycleClient lifecycleClient,
            IDockerDaemonChecker daemonChecker)
        {
            statusFromLinux.Subscribe(status => _logger.Info($"Linux daemon reports {status.Status}"));
        }
    }

    public interface IDockerDaemonChecker { }
    public class DockerDaemonChecker : IDockerDaemonChecker { public DockerDaemonChecker(IDockerDaemonClient daemonClient) { } }
    public interface IDockerCliAPIServer { }
    public class DockerCliAPIServer : IDockerCliAPIServer { public DockerCliAPIServer(ISystemShutdownCancellationTokenSource source, DynamicPaths paths) { } }
}

namespace Docker.Engines.ManagedProcesses
{
    using Docker.Core;

    public interface IVpnKit { }
    public class VpnKit : IVpnKit { public VpnKit(ISystemShutdownCancellationTokenSource source) { } }
    public interface IVpnKitBridge { }
    public class VpnKitBridge : IVpnKitBridge { public VpnKitBridge(ISystemShutdownCancellationTokenSource source) { } }
    public interface IProxyProcess { }
    public class ApiProxy : IProxyProcess { public ApiProxy(ISystemShutdownCancellationTokenSource source, DynamicPaths paths) { } }
}

namespace Docker.Engines.WSL2
{
    using Docker.ApiServices;
    using Docker.ApiServices.DaemonConfig;
    using Docker.ApiServices.Notifications;
    using Docker.ApiServices.StateMachines;
    using Docker.ApiServices.UserPrompts;
    using Docker.ApiServices.WSL2;
    using Docker.Core;
    using Docker.Core.BackendAPI;
    using Docker.Core.GoBackend;
    using Docker.Engines.ManagedProcesses;

    public class LinuxWSL2Engine : ContainerEngine
    {
        public LinuxWSL2Engine(
            IVpnKit vpnkit,
            IVpnKitBridge vpnkitBridge,
            IDockerCliAPIServer dockerCliApiServer,
            ILifecycleClient lifecycleClient,
            IWslKeepAlive wslKeepAlive,
            SettingsLoader settingsLoader,
            IProxyProcess proxyProcess,
            IServiceAPIClient serviceAPIClient,
            IWslCommand wslCommand,
            IWslIntegrationService wslIntegrationService,
            IWSL2Provisioning wslProvisioning,
            IWSL2Configurator wslConfigurator,
            ILinuxkitDaemonStartup linuxkitDaemonStartup,
            IWindowsOsInfo osInfo,
            IInfrastructureObjectScopeProvider scopeProvider,
            IWSLIntegrationPrompt wslIntegrationPrompt,
            ISystrayNotifications systray,
            WslDistroInfoProvider wslDistroInfoProvider,
            ISystemShutdownCancellationTokenSource systemShutdownCancellationTokenSource,
            IGoBackendClient backendClient,
            IDaemonConfigLoader daemonConfigLoader)
            : base(EngineType.WSL2)
        {
        }
    }

    public interface IWslKeepAlive { }
    public class WslKeepAlive : IWslKeepAlive { }
    public interface IWSL2DistroDirCleanup { }
    public class WSL2DistroDirCleanup : IWSL2DistroDirCleanup { }
    public interface IWslCommand { }
    public class WslCommand : IWslCommand { }
    public class WslDistroInfoProvider { public WslDistroInfoProvider(IWslCommand wslCommand, IWindowsOsInfo osInfo) { } }
    public interface IWSL2Provisioning { }
    public class WSL2Provisioning : IWSL2Provisioning { public WSL2Provisioning(IWslCommand wslCommand, IVersion version, IChannel channel, IWSL2DistroDirCleanup distroDirCleanup, WslDistroInfoProvider distroInfoProvider) { } }
    public interface IWSL2Configurator { }
    public class WSL2Configurator : IWSL2Configurator { }
}
