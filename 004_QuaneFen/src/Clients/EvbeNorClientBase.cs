/*
 * Builds the HTTP client that derived API clients share: one RestClient per instance, pointed at
 * the settings' base address and authenticated by an EvbeNorAuthenticator built from the same
 * logger and settings.
 */
using QuaneFen.Authenticators;
using QuaneFen.Models;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace QuaneFen.Clients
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
            // Request bodies are written without indentation and null members are dropped, so an
            // anonymous body whose field is null is sent without that field.
            RestClient.UseNewtonsoftJson(new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });
        }
    }
}
