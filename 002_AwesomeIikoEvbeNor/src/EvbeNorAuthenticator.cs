/*
 * Attaches the configured token and a JSON content type to each request that a client sends
 * through it.
 */
using System;
using System.Threading.Tasks;
using Awesome.Iiko.EvbeNor.Models;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;

namespace Awesome.Iiko.EvbeNor
{
    public class EvbeNorAuthenticator : IAuthenticator
    {
        private readonly ILogger Logger;
        private readonly EvbeNorSettings Settings;
        private const string AuthorizationHeaderName = "Authorization";
        private const string ContentTypeHeaderName = "Content-type";
        private const string ContentTypeHeaderKey = "application/json";

        public EvbeNorAuthenticator(ILogger logger, EvbeNorSettings settings)
        {
            Logger = logger;
            Settings = settings;

        }

        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            try
            {
                // The token goes into the Authorization header as it stands, with no scheme prefix
                // added.
                request
                    .AddHeader(AuthorizationHeaderName, Settings.AuthToken)
                    .AddHeader(ContentTypeHeaderName, ContentTypeHeaderKey);

                return new ValueTask();
            }
            catch (Exception exception)
            {
                // A failure is logged and handed back as a faulted task rather than thrown, so it
                // surfaces when the request awaits authentication.
                Logger.Error(exception, "При аутентификации произошла ошибка: {ErrorMessage}", exception.Message);
                return new ValueTask(Task.FromException(exception));
            }
        }
    }
}
