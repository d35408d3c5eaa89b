/*
 * Holds the credentials for an order login; the upper-case property names are used as written.
 */
namespace MelsaFen.Model.Api.Request
{
    public class OrderLoginRequest
    {
        public string USERNAME { get; set; }
        public string PASSWORD { get; set; }
    }
}
