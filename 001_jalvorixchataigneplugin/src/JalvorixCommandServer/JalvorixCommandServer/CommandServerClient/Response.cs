/*
 * Reply envelope holding a track id, a status string and an Error.
 */
namespace Jalvorix.CommandServerClient
{
    public class Response
    {
        public string TrackId { get; set; }
        public string Status { get; set; }
        public Error Error { get; set; }
    }
}
