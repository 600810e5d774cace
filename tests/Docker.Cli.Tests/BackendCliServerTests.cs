/*
 * Drives the back-end CLI server end to end over named pipes. Each test either starts a server in
 * this process or launches docker-backend.exe under mono, then sends hand-written HTTP/1.1
 * requests to ping, enginecli/start, enginecli/stop and docker/state. Engine and daemon events are
 * checked through the log lines written to standard output. For in-process servers the constructor
 * sends that output into a buffer, while a child process has its output read back after it exits.
 * Each test uses its own pipe name.
 */
namespace Docker.Cli.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using Docker.ApiServices.StateMachines;
    using Docker.Core.IPC;
    using Xunit;

    public class BackendCliServerTests
    {
        private readonly StringWriter _log = new StringWriter();

        public BackendCliServerTests()
        {
            // The writer is synchronized because server threads log into it while the test reads
            // it; Console.Out is process-wide, so every later write in this process lands in _log.
            Console.SetOut(TextWriter.Synchronized(_log));
        }

        [Fact]
        public void PingAnswersOkFromDockerCli()
        {
            using (Start(EngineType.LinuxHyperV, "test-ping"))
            {
                var response = Send("test-ping", "GET ping");
                Assert.StartsWith("HTTP/1.1 200 OK", response);
                Assert.Contains("Server: DockerCLI", response);
            }
        }

        [Fact]
        public void StartStartsTheEngineOnce()
        {
            using (Start(EngineType.LinuxHyperV, "test-start"))
            {
                Assert.StartsWith("HTTP/1.1 204", Send("test-start", "POST enginecli/start"));
                // The second start's response is not asserted; only the log count below matters.
                Send("test-start", "POST enginecli/start");
                Assert.Equal(1, Count("LinuxHyperV engine started"));
            }
        }

        [Fact]
        public void FailedToStartLetsALaterStartRunAgain()
        {
            using (Start(EngineType.Windows, "test-failed"))
            {
                Send("test-failed", "POST enginecli/start");
                Send("test-failed", "POST docker/state", "{\"status\":\"failed to start\"}");
                Send("test-failed", "POST enginecli/start");
                // This expects the failure status to be logged once as EngineError and the engine
                // to start twice, so the failed state lets the second start run again.
                Assert.Equal(1, Count("Linux daemon reports EngineError"));
                Assert.Equal(2, Count("Windows engine started"));
            }
        }

        [Fact]
        public void RunningThenStopStopsTheEngineAndExits()
        {
            var output = Run("WSL2 test-wsl2", "{\"status\":\"running\"}");
            Assert.Contains("Linux daemon reports EngineRunning", output);
            Assert.Contains("Stopping WSL2 engine", output);
            Assert.Contains("WSL2 engine stopped", output);
        }

        [Fact]
        public void StopWhileStartingStopsTheEngine()
        {
            // No daemon status is sent, so the stop arrives while the engine is still starting.
            Assert.Contains("Windows engine stopped", Run("Windows test-starting"));
        }

        [Fact]
        public void StopWithoutARunningDaemonLeavesTheEngine()
        {
            // Stopped, unknown and empty statuses must not count as a running daemon, so the stop
            // request logs no "Stopping" line.
            var output = Run("LinuxHyperV test-idle", "{\"status\":\"stopped\"}", "{\"status\":\"bogus\"}", "{}");
            Assert.Contains("LinuxHyperV engine started", output);
            Assert.DoesNotContain("Stopping", output);
        }

        [Fact]
        public void WrongArgumentsExitWithUsage()
        {
            // One argument fails the two-argument check, so the process prints usage and exits
            // with 1.
            var program = Mono("Linux");
            program.WaitForExit();
            Assert.Equal(1, program.ExitCode);
        }

        private static IDisposable Start(EngineType type, string pipe)
        {
            return BackendCliServer.Start(pipe, new DockerUsersGroup(), new HttpCliControllerActivator(new BackendCliApiController(type)));
        }

        private static Process Mono(string arguments)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "docker-backend.exe");
            // Only standard output is redirected, so the usage line, which goes to standard error,
            // is not captured.
            return Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {arguments}") { UseShellExecute = false, RedirectStandardOutput = true });
        }

        // Starts the program, starts its engine, reports the states, stops it: it must exit 0.
        private static string Run(string arguments, params string[] states)
        {
            var program = Mono(arguments);
            // The pipe name is the second word of the arguments, e.g. "test-wsl2" from "WSL2
            // test-wsl2".
            var pipe = arguments.Split(' ')[1];
            // Connect waits up to 20 seconds, which covers the child process still setting up its
            // pipe.
            Send(pipe, "POST enginecli/start");
            foreach (var state in states)
            {
                Send(pipe, "POST docker/state", state);
            }

            Send(pipe, "POST enginecli/stop");
            // The stop request is what ends the process, so false here means it was still running
            // after 20 seconds.
            Assert.True(program.WaitForExit(20000));
            Assert.Equal(0, program.ExitCode);
            return program.StandardOutput.ReadToEnd();
        }

        private static string Send(string pipe, string request, string body = "")
        {
            using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut))
            {
                client.Connect(20000);
                // Replace changes every space, so request strings hold exactly one; "POST
                // enginecli/start" becomes "POST /enginecli/start HTTP/1.1".
                var head = request.Replace(" ", " /") + " HTTP/1.1\r\nHost: localhost\r\nContent-Type: application/json\r\n";
                // Content-Length counts characters, which matches the UTF-8 byte count only for
                // ASCII bodies such as these.
                var bytes = Encoding.UTF8.GetBytes(head + $"Content-Length: {body.Length}\r\n\r\n{body}");
                client.Write(bytes, 0, bytes.Length);
                // ReadToEnd returns once the server closes the pipe after its single response.
                return new StreamReader(client).ReadToEnd();
            }
        }

        private int Count(string line)
        {
            // Splitting on the line gives one more piece than there are occurrences: "a X b X"
            // splits into three pieces, giving 2.
            return _log.ToString().Split(new[] { line }, StringSplitOptions.None).Length - 1;
        }
    }
}
