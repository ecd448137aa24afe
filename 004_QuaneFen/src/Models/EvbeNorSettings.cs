/*
 * Holds the base address for REST calls and an authentication token.
 */
namespace QuaneFen.Models
{
    public class EvbeNorSettings
    {
        public System.Uri BaseUri { get; set; }

        public string AuthToken { get; set; }
    }
}
