/*
 * Wraps one container engine in a small state machine driven from two sides: Start and Stop called
 * by the HTTP controller, and state strings pushed in through SetState. The constructor
 * initializes settings, then InitializeEngine builds the engine for the requested type from the
 * dependencies held in fields. Start and Stop block on the engine's async methods and only move
 * _state to Starting or Stopping. Running and Stopped are reached only when SetState receives the
 * matching string, which is also relayed as a daemon status through the _statusFromLinux mediator
 * that InitializeEngine hands to the linuxkit startup component.
 */
namespace Docker.Cli
{
    using System;
    using Docker.ApiServices;
    using Docker.ApiServices.DaemonConfig;
    using Docker.ApiServices.EngineStatus;
    using Docker.ApiServices.StateMachines;
    using Docker.ApiServices.UserPrompts;
    using Docker.ApiServices.WSL2;
    using Docker.Core;
    using Docker.Core.BackendAPI;
    using Docker.Core.Cli;
    using Docker.Core.GoBackend;
    using Docker.Engines;
    using Docker.Engines.ManagedProcesses;
    using Docker.Engines.WSL2;

    public class EngineCli
    {
        private readonly IContainerEngine _engine;

        private readonly ILogger _logger = new Logger(typeof(EngineCli));
        private readonly ICliOptionsLoader _cliOptionsLoader = new CliOptionsLoader();
        private readonly CommandLineOptions _commandLineOptions = new CommandLineOptions();
        private readonly IComponentVersions _componentVersions = new ComponentVersions();
        private readonly DynamicPaths _dynamicPaths = new DynamicPaths();
        private readonly IBackendAPIActions _backendAPIActions = new UnattendedBackendAPIActions();
        private readonly SettingsLoader _settingsLoader;
        private readonly ICmd _cmd = new Cmd();
        private readonly IDockerDaemonClient _daemonClient = new DockerDaemonClient();
        private readonly IGoBackendClient _backendClient = new GoBackendClient();
        private readonly IInfrastructureObjectScopeProvider _infrastructureObjectScopeProvider = new InfrastructureObjectScopeProvider();
        private readonly IVersion _version = new Core.Version();
        private readonly ILifecycleClient _lifecycleClient = new LifecycleClient();
        private readonly ApiServices.Notifications.ISystrayNotifications _systray = new ApiServices.Notifications.NoOpSystrayNotifications();
        private readonly IWslKeepAlive _wslKeepAlive = new WslKeepAlive();
        private readonly IWSL2DistroDirCleanup _distroDirCleanup = new WSL2DistroDirCleanup();
        private readonly IWSLIntegrationPrompt _wslIntegrationPrompt = new NoOpWSLIntegrationPrompt();
        private readonly IWslCommand _wslCommand = new WslCommand();
        private readonly IWindowsOsInfo _osInfo = new WindowsOsInfo();
        /// <summary>
        /// The only values raised on this mediator are EngineError and EngineRunning, both from
        /// SetState.
        /// </summary>
        private readonly Mediator<ApiServices.Services.DaemonStatusReceivedFromLinux> _statusFromLinux = new Mediator<ApiServices.Services.DaemonStatusReceivedFromLinux>();
        private readonly Mediator<ApiServices.Kubernetes.KubernetesStateNotification> _kubernetesStateMediator = new Mediator<ApiServices.Kubernetes.KubernetesStateNotification>();
        private readonly Mediator<DefaultWSLDistroChanged> _defaultDistroMediator = new Mediator<DefaultWSLDistroChanged>();
        private readonly Mediator<ApiServices.Services.SettingsServices.WslIntegrationSettingsChanged> _wslIntegrationSettingsChangedMediator = new Mediator<ApiServices.Services.SettingsServices.WslIntegrationSettingsChanged>();
        /// <summary>
        /// Transitions are Stopped to Starting (Start), then Running or Error (SetState, or Error
        /// when Start throws), then Stopping (Stop), then Stopped (SetState).
        /// </summary>
        private EngineState _state;

        public EngineCli(EngineType type)
        {
            _settingsLoader = new SettingsLoader(_backendClient);
            // The loader is initialized before InitializeEngine, which passes it to every engine
            // type it builds and to WslIntegrationService.
            _settingsLoader.Initialize();

            _engine = InitializeEngine(type);

            // InitializeEngine returns null for an unhandled type or a host that cannot run WSL2.
            // The constructor turns that into an exception, so no EngineCli exists without an
            // engine.
            if (_engine == null)
            {
                throw new Exception("Failed to initialize engine");
            }

            _state = EngineState.Stopped;
        }

        public IContainerEngine Engine => this._engine;

        public void Start()
        {
            // Start is accepted only from Stopped or Error. A retry after a failed start works,
            // while a call during Starting, Running or Stopping returns without doing anything.
            if (this._state != EngineState.Stopped && this._state != EngineState.Error)
            {
                // already started
                return;
            }

            this._state = EngineState.Starting;
            this._logger.Info($"Starting {this._engine.Type} engine");
            try
            {
                // This blocks until the engine's asynchronous start finishes. Success leaves
                // _state at Starting, and it becomes Running only when a "running" string arrives
                // through SetState.
                this._engine.DoStartAsync(default).GetAwaiter().GetResult();
            }
            catch
            {
                // Setting Error lets a later Start try again. The exception is rethrown to the
                // controller, which logs it.
                this._state = EngineState.Error;
                throw;
            }
        }

        public void Stop()
        {
            // Stop is accepted only from Running or Starting. From Stopped, Error or Stopping it
            // returns without touching the engine.
            if (this._state != EngineState.Running && this._state != EngineState.Starting)
            {
                // already stopped
                return;
            }

            this._state = EngineState.Stopping;
            this._logger.Info($"Stopping {this._engine.Type} engine");
            // Exceptions here are not caught, so _state stays Stopping and the caller sees the
            // failure. Stopped is set only by a later "stopped" notification.
            this._engine.DoStopAsync(default).GetAwaiter().GetResult();
        }

        public void SetState(EngineStateNotification notification)
        {
            // ParseReportableStatus updates _state as a side effect. For example, "running" sets
            // Running and yields EngineRunning, which is raised below, while "stopped" sets
            // Stopped and yields null, so nothing is raised.
            var containerStatus = this.ParseReportableStatus(notification.State);

            if (containerStatus.HasValue)
            {
                this._statusFromLinux.Raise(new ApiServices.Services.DaemonStatusReceivedFromLinux(containerStatus.Value));
            }
        }

        private IContainerEngine InitializeEngine(EngineType type)
        {
            // One shutdown cancellation source is shared by VpnKit, the bridge, the API proxy, the
            // WSL integration service, the CLI API server and the WSL2 engine.
            ISystemShutdownCancellationTokenSource systemShutdownCancellationTokenSource = new SystemShutdownCancellationTokenSource();
            IVpnKit vpnkit = new VpnKit(systemShutdownCancellationTokenSource);
            IVpnKitBridge vpnkitBridge = new VpnKitBridge(systemShutdownCancellationTokenSource);
            IProxyProcess proxyProcess = new ApiProxy(systemShutdownCancellationTokenSource, _dynamicPaths);
            // The same distro info provider goes to the WSL integration service, WSL2 provisioning
            // and the WSL2 engine.
            WslDistroInfoProvider distroInfoProvider = new WslDistroInfoProvider(_wslCommand, _osInfo);
            IWslIntegrationService wslIntegrationService = new WslIntegrationService(
                this._cmd,
                this._settingsLoader,
                this._dynamicPaths,
                distroInfoProvider,
                this._wslIntegrationSettingsChangedMediator,
                this._kubernetesStateMediator,
                this._defaultDistroMediator,
                this._wslIntegrationPrompt,
                this._cliOptionsLoader,
                systemShutdownCancellationTokenSource);
            IChannel channel = new Channel(this._commandLineOptions, this._componentVersions);
            IWSL2Provisioning wslProvisioning = new WSL2Provisioning(this._wslCommand, this._version, channel, this._distroDirCleanup, distroInfoProvider);
            IWSL2Configurator wslConfigurator = new WSL2Configurator();
            IDockerDaemonChecker daemonChecker = new DockerDaemonChecker(this._daemonClient);
            // Linuxkit startup receives _statusFromLinux, the same mediator SetState raises on. It
            // is passed to the Hyper-V and WSL2 engines, but not to the Windows engine.
            ILinuxkitDaemonStartup linuxKitStartup = new LinuxkitDaemonStartup(this._statusFromLinux, this._lifecycleClient, daemonChecker);
            IDockerCliAPIServer dockerCliApiServer = new DockerCliAPIServer(systemShutdownCancellationTokenSource, this._dynamicPaths);
            IBackendAPIPipeResolver pipeResolver = new BackendAPIPipeResolverWithNoVersionCheck(this._version, this._backendAPIActions, this._cmd);
            IServiceAPIClient serviceAPIClient = new ServiceAPIClient(pipeResolver);
            IDaemonConfigLoader daemonConfigLoader = new DaemonConfigLoader(this._backendClient);

            // All collaborators above are built before the switch for every type, so the Windows
            // case also constructs WSL and linuxkit objects that it never receives.
            switch (type)
            {
                case EngineType.Windows:
                    {
                        var windowsPolicyHelper = new WindowsPolicyHelper();
                        return new WindowsContainersEngine(
                            windowsPolicyHelper,
                            daemonConfigLoader,
                            this._settingsLoader,
                            daemonChecker,
                            vpnkit,
                            proxyProcess,
                            serviceAPIClient,
                            this._backendClient);
                    }

                case EngineType.LinuxHyperV:
                    {
                        return new LinuxHyperVEngine(
                            serviceAPIClient,
                            vpnkitBridge,
                            this._settingsLoader,
                            vpnkit,
                            proxyProcess,
                            dockerCliApiServer,
                            this._lifecycleClient,
                            linuxKitStartup,
                            this._osInfo,
                            this._backendClient,
                            daemonConfigLoader);
                    }

                case EngineType.WSL2:
                    {
                        // The capability check uses a new WindowsOsInfo instance separate from
                        // _osInfo. When CanRunWSL2 is false, the null return makes the constructor
                        // throw.
                        WindowsOsInfo osInfo = new WindowsOsInfo();
                        if (!osInfo.CanRunWSL2)
                        {
                            this._logger.Error("Host machine cannot run WSL2.");
                            return null;
                        }

                        this._logger.Info("Booting WSL2 engine");
                        return new LinuxWSL2Engine(
                            vpnkit,
                            vpnkitBridge,
                            dockerCliApiServer,
                            this._lifecycleClient,
                            this._wslKeepAlive,
                            this._settingsLoader,
                            proxyProcess,
                            serviceAPIClient,
                            wslCommand: _wslCommand,
                            wslIntegrationService: wslIntegrationService,
                            wslProvisioning: wslProvisioning,
                            wslConfigurator: wslConfigurator,
                            linuxkitDaemonStartup: linuxKitStartup,
                            osInfo: _osInfo,
                            scopeProvider: this._infrastructureObjectScopeProvider,
                            wslIntegrationPrompt: this._wslIntegrationPrompt,
                            _systray,
                            wslDistroInfoProvider: distroInfoProvider,
                            systemShutdownCancellationTokenSource,
                            this._backendClient,
                            daemonConfigLoader);
                    }

                default:
                    // Any other EngineType yields null, which the constructor also turns into an
                    // exception.
                    return null;
            }
        }

        private ContainerEngineStatus? ParseReportableStatus(string state)
        {
            // The match is exact and case-sensitive, so "Running" or " running" falls to the
            // default branch.
            switch (state)
            {
                // A failed start reported from outside sets Error, which lets Start run again.
                case "failed to start":
                    this._state = EngineState.Error;
                    return ContainerEngineStatus.EngineError;
                case "running":
                    this._state = EngineState.Running;
                    return ContainerEngineStatus.EngineRunning;
                case "stopped":
                    this._state = EngineState.Stopped;
                    // A stop changes _state but returns null, so SetState raises nothing on the
                    // mediator.
                    return null;
                // Unknown strings leave _state unchanged and return null, so nothing is raised.
                default:
                    // Do not except on unknown state as it would lead to unhandled exceptions
                    return null;
            }
        }
    }
}
