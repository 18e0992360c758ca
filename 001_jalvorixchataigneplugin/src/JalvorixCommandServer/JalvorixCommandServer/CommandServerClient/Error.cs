/*
 * A code-and-message error pair that Response carries and ResponseException wraps.
 */
namespace Jalvorix.CommandServerClient
{
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
    }
}
