/*
 * Base address for the RestClient and the raw Authorization header token.
 */
using System;

namespace Awesome.Iiko.EvbeNor.Models
{
    public class EvbeNorSettings
    {
        public Uri BaseUri { get; set; }
        public string AuthToken { get; set; }
    }
}
