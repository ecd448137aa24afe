/*
 * Attaches the authorization token from the settings and a JSON content-type header to each
 * request passed to it. Authenticate delegates to AddEvbeNorHeaders and, when that throws, logs
 * the error and hands it back as a faulted ValueTask instead of throwing synchronously.
 */
using System;
using System.Threading.Tasks;
using QuaneFen.Models;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;

namespace QuaneFen.Authenticators
{
    /// <inheritdoc />
    public class EvbeNorAuthenticator : IAuthenticator
    {
        private const string AuthorizationHeaderName = "Authorization";
        private const string ContentTypeHeaderName = "Content-type";
        private const string ContentTypeHeaderKey = "application/json";

        private readonly ILogger Logger;
        private readonly EvbeNorSettings Settings;

        /// <summary>
        /// Конструктор для создания экземпляра класса <see cref="EvbeNorAuthenticator"/>
        /// </summary>
        public EvbeNorAuthenticator(ILogger logger, EvbeNorSettings settings)
        {
            Logger = logger;
            Settings = settings;
        }

        #region IAuthenticator Members

        /// <inheritdoc />
        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            try
            {
                // AddHeader adds to the passed request itself, so the returned request needs no
                // further use here.
                AddEvbeNorHeaders(request, Settings);
                return new ValueTask();
            }
            catch (Exception e)
            {
                Logger.Error(e, "При аутентификации произошла ошибка: {ErrorMessage}", e.Message);
                // A faulted ValueTask lets the caller see the exception when it awaits
                // authentication, after it has already been logged here.
                return new ValueTask(Task.FromException(e));
            }
        }

        #endregion

        /// <summary>
        /// Добавляет в запрос Bit-touch заголовки для проверки клиента
        /// </summary>
        /// <param name="request">Запрос</param>
        /// <param name="settings">Настройки Bit-touch</param>
        public RestRequest AddEvbeNorHeaders(RestRequest request, EvbeNorSettings settings)
        {
            return request
                .AddHeader(AuthorizationHeaderName, settings.AuthToken)
                .AddHeader(ContentTypeHeaderName, ContentTypeHeaderKey);
        }
    }
}
