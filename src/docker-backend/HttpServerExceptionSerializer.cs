/*
 * Turns an exception that Web API hands to its exception handler into a 500 Internal Server Error
 * response whose error body carries the exception's message.
 */
namespace Docker.Backend
{
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.ExceptionHandling;
    using System.Web.Http.Results;

    public class HttpServerExceptionSerializer : IExceptionHandler
    {
        public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            context.Result = new ResponseMessageResult(
                context.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, context.Exception.Message));
            return Task.CompletedTask;
        }
    }
}
