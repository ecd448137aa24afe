/*
 * Asks the POS server for an order's payment limit from one wallet with a blocking GET, and turns
 * any failure into a logged error and a null result.
 */
using System;
using Awesome.Iiko.Pos.Models;
using RestSharp;
using RestSharp.Authenticators;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Awesome.Iiko.Pos.Clients
{
    /// <summary>
    /// Asks the POS integration API at http://Server:Port, with Login and Password.
    /// </summary>
    internal class PaymentClient : IPaymentClient
    {
        private const string ApiPaymentLimitPath = "api/v1/orders/{0}/payment_limit";

        private readonly ILogger _logger;
        private readonly RestClient _restClient;

        public PaymentClient(ILogger logger, IikoPosAuthenticateData authenticateData)
        {
            _logger = logger;
            // Port 80 is used when none is set.
            _restClient = new RestClient(new UriBuilder("http", authenticateData.Server, authenticateData.Port ?? 80).Uri)
            {
                Authenticator = new HttpBasicAuthenticator(authenticateData.Login, authenticateData.Password)
            };
            _restClient.UseNewtonsoftJson();
        }

        public PaymentLimit GetPaymentLimit(Guid orderId, Guid walletId)
        {
            try
            {
                // For order X and wallet W this builds api/v1/orders/X/payment_limit?walletId=W,
                // relative to the server's base URI.
                var request = new RestRequest(string.Format(ApiPaymentLimitPath, orderId)).AddQueryParameter("walletId", walletId.ToString());
                // Waits synchronously on the async call, holding the calling thread until the
                // response or an exception arrives.
                var response = _restClient.ExecuteAsync<PaymentLimit>(request).GetAwaiter().GetResult();
                if (response.IsSuccessful)
                {
                    return response.Data;
                }

                // Non-success responses log the resource, status code and raw body before falling
                // through to null.
                _logger?.Error(response.ErrorException, "GET {Path} failed: {StatusCode} {Content}", request.Resource, response.StatusCode, response.Content);
            }
            catch (Exception e)
            {
                _logger?.Error(e, e.Message);
            }
            return null;
        }
    }
}
