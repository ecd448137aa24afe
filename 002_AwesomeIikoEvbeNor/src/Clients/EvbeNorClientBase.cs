/*
 * Gives each client a RestClient bound to the configured base URI. The authenticator adds headers
 * to every request, and Newtonsoft handles JSON.
 */
using Awesome.Iiko.EvbeNor.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Awesome.Iiko.EvbeNor.Clients
{
    public abstract class EvbeNorClientBase
    {
        public RestClient RestClient { get; set; }
        public readonly ILogger Logger;
        private readonly EvbeNorSettings Settings;

        protected EvbeNorClientBase(ILogger logger, EvbeNorSettings settings)
        {
            Logger = logger;
            Settings = settings;
            RestClient = new RestClient(Settings.BaseUri)
            {
                Authenticator = new EvbeNorAuthenticator(logger, settings)
            };
            // Switches the client to Newtonsoft, so the JsonProperty names on the models apply.
            RestClient.UseNewtonsoftJson();
        }
    }
}
