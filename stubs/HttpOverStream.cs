// Stand-in for the maker's HttpOverStream package, which cannot be had here: HTTP/1.1 over a
// named pipe, one request a connection, each connection served at once.
namespace HttpOverStream
{
}

namespace HttpOverStream.NamedPipe
{
    using System;
    using System.IO.Pipes;
    using System.Threading;
    using System.Threading.Tasks;

    public class NamedPipeListener : IDisposable
    {
        private readonly string _pipeName;
        private readonly int _maxServerInstances;
        private readonly PipeSecurity _pipeSecurity;
        private readonly CancellationTokenSource _stopped = new CancellationTokenSource();

        public NamedPipeListener(string pipeName, int? maxServerInstances, PipeSecurity pipeSecurity)
        {
            _pipeName = pipeName;
            _maxServerInstances = maxServerInstances ?? NamedPipeServerStream.MaxAllowedServerInstances;
            _pipeSecurity = pipeSecurity;
        }

        public async Task<NamedPipeServerStream> AcceptAsync()
        {
            NamedPipeServerStream pipe;
            try
            {
                pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, _maxServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _pipeSecurity);
            }
            catch (PlatformNotSupportedException)
            {
                // Mono on Unix: the pipe is the socket /tmp/CoreFxPipe_<name>, which has no Windows ACL
                pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, _maxServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            }

            // Mono does not cancel the wait: the pipe is closed instead.
            using (_stopped.Token.Register(pipe.Dispose))
            {
                await pipe.WaitForConnectionAsync(_stopped.Token);
            }

            return pipe;
        }

        public void Dispose() => _stopped.Cancel();
    }
}

namespace HttpOverStream.Server.Owin
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http;
    using global::Owin;
    using HttpOverStream.NamedPipe;

    public static class CustomListenerHost
    {
        public static IDisposable Start(Action<IAppBuilder> startup, NamedPipeListener listener)
        {
            var builder = new AppBuilder();
            startup(builder);
            var invoker = new HttpMessageInvoker(builder.Server);
            Task.Run(async () =>
            {
                while (true)
                {
                    var stream = await listener.AcceptAsync();
                    _ = Task.Run(() => Serve(invoker, stream));
                }
            });
            return listener;
        }

        private static void Serve(HttpMessageInvoker invoker, Stream stream)
        {
            using (stream)
            {
                var message = new MemoryStream();
                for (var last = 0; last != 0x0D0A0D0A;)
                {
                    var next = stream.ReadByte();
                    if (next < 0)
                    {
                        return;
                    }

                    message.WriteByte((byte)next);
                    last = (last << 8) | next;
                }

                var length = Regex.Match(Encoding.ASCII.GetString(message.ToArray()), @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                for (int read = 0, n; read < body.Length; read += n)
                {
                    if ((n = stream.Read(body, read, body.Length - read)) == 0)
                    {
                        return;
                    }
                }

                message.Write(body, 0, body.Length);
                var content = new ByteArrayContent(message.ToArray());
                content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/http; msgtype=request");
                var request = content.ReadAsHttpRequestMessageAsync().Result;
                var response = invoker.SendAsync(request, CancellationToken.None).Result;
                new HttpMessageContent(response).CopyToAsync(stream).Wait();
            }
        }

        private class AppBuilder : IAppBuilder
        {
            public HttpServer Server { get; set; }
        }
    }
}
