/*
 * Adds a typed Data payload to the track id, status and error of Response.
 */
namespace Jalvorix.CommandServerClient
{
    public class Response<T> : Response
    {
        public T Data { get; set; }
    }
}
