/*
 * Registers this plugin with the remote service and unregisters it, using REST calls that go
 * through the shared client and its logging Execute extension. Connect posts the plugin's listen
 * addresses and version. It turns every failure into a ConnectResponse that carries errors, so
 * callers check IsSuccess and Errors instead of catching. Disconnect posts an error message, or a
 * fixed placeholder when there is none, and reduces every outcome to a bool.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Awesome.Iiko.EvbeNor.Extensions;
using Awesome.Iiko.EvbeNor.Models;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Awesome.Iiko.EvbeNor.Clients
{
    public class AuthClient : EvbeNorClientBase, IAuthClient
    {
        private const string ApiConnectPath = "api/v1/plugins/connect";
        private const string ApiDisconnectPath = "api/v1/plugins/disconnect";
        private const string PluginAddress = "{0}:{1}";
        private const string NoneErrorValue = "None";

        public AuthClient(ILogger logger, EvbeNorSettings settings) : base(logger, settings)
        {
        }

        public ConnectResponse Connect(string[] pluginIps, int pluginPort, Version pluginVersion)
        {
            try
            {
                // The first IP is the main address, and every IP, the first included, goes in the
                // list. With IPs A and B and port 9000 this sends A:9000 and [A:9000, B:9000]. An
                // empty array makes First throw, which ends in the catch below.
                var restRequest = new RestSharp.RestRequest(ApiConnectPath, RestSharp.Method.Post)
                    .AddJsonBody(new
                    {
                        PluginAddress = string.Format(PluginAddress, pluginIps.First(), pluginPort),
                        ListenAddressList = pluginIps.Select(ip => string.Format(PluginAddress, ip, pluginPort)),
                        PluginVersion = pluginVersion.ToString()
                    });
                var restResponse = RestClient.Execute<ConnectResponse>(restRequest, Logger);
                var connectResponse = restResponse.Data;
                // Null Data, when the server is unreachable or the body can't be parsed, becomes an
                // unsuccessful response carrying the transport error or the HTTP status.
                if (connectResponse == null)
                {
                    return new ConnectResponse
                    {
                        Errors = new ReadOnlyCollection<string>(new List<string> { restResponse.ErrorMessage ?? restResponse.StatusCode.ToString() })
                    };
                }
                // The HTTP outcome replaces whatever success flag the body carried.
                connectResponse.IsSuccess = restResponse.IsSuccessful;
                return connectResponse;
            }
            catch (Exception exception)
            {
                // Any other failure becomes an unsuccessful response carrying the message.
                return new ConnectResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { exception.Message })
                };               
            }
        }

        public bool Disconnect(Exception exception = null)
        {
            try
            {
                var restRequest = new RestSharp.RestRequest(ApiDisconnectPath, RestSharp.Method.Post);
                if (exception == null)
                {
                    restRequest.AddJsonBody(new
                    {
                        ErrorMessage = NoneErrorValue
                    });
                }
                else
                {
                    restRequest.AddJsonBody(new
                    {
                        ErrorMessage = exception?.Message
                    });
                }

                // Data stays false when the body is missing or isn't a bool, so any unparsed reply
                // counts as failure.
                var restResponse = RestClient.Execute<bool>(restRequest, Logger);
                var response = restResponse.Data;
                return response;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
