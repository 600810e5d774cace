/*
 * Answers a GET request with an empty 200 OK.
 */
namespace Docker.Backend.HttpAPI
{
    using System.Web.Http;

    public class PingController : ApiController
    {
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok();
        }
    }
}
