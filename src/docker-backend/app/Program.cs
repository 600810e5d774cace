/*
 * Checks for an engine type and a pipe name, serves the back-end CLI API for that engine on that
 * pipe, then parks the main thread.
 */
namespace Docker.Cli
{
    using System;
    using System.Threading;
    using Docker.ApiServices.StateMachines;
    using Docker.Core.IPC;

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "2"
            // selects WSL2.
            if (args.Length != 2 || !Enum.TryParse(args[0], out EngineType type))
            {
                Console.Error.WriteLine("usage: docker-backend <Windows|LinuxHyperV|WSL2> <pipe name>");
                return 1;
            }

            var activator = new HttpCliControllerActivator(new BackendCliApiController(type));
            BackendCliServer.Start(args[1], new DockerUsersGroup(), activator);

            // enginecli/stop ends the process
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
