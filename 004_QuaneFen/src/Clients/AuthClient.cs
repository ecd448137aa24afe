/*
 * Registers and unregisters the plugin with the remote service through two POST endpoints, using
 * the RestClient and Logger that EvbeNorClientBase sets up. Connect sends every plugin address and
 * the version, retries through SafeExecute, and returns the deserialized ConnectResponse with
 * IsSuccess taken from the HTTP outcome. Disconnect reports an error message, or a fixed marker
 * when there is none, and returns the server's boolean reply. Neither method lets an exception
 * out: a failure becomes an error response or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneFen.Extensions;
using QuaneFen.Models;
using Newtonsoft.Json;
using RestSharp;
using Serilog;

namespace QuaneFen.Clients
{
    public class AuthClient : EvbeNorClientBase, IAuthClient
    {
        private const string ApiConnectPath = "api/v1/plugins/connect";
        private const string ApiDisconnectPath = "api/v1/plugins/disconnect";

        private const string NoneErrorValue = "None";
        /// <summary>
        /// Joins ip and port with a colon; an ip of a.b.c.d and port 8080 give a.b.c.d:8080.
        /// </summary>
        private const string PluginAddress = "{0}:{1}";

        public AuthClient(ILogger logger, EvbeNorSettings settings) : base(logger, settings)
        {

        }

        public ConnectResponse Connect(string[] pluginIps, int pluginPort, Version pluginVersion, bool isMainTerminal)
        {
            try
            {
                // The first ip becomes plugin_address and every ip, the first included, goes into
                // all_addresses. An empty array makes First throw, and the catch below turns that
                // into an error response.
                var request = new RestRequest(ApiConnectPath, Method.Post)
                    .AddJsonBody(new
                    {
                        plugin_address = string.Format(PluginAddress, pluginIps.First(), pluginPort),
                        all_addresses = pluginIps.Select(ip => string.Format(PluginAddress, ip, pluginPort)),
                        plugin_version = pluginVersion.ToString(),
                        is_main_terminal = isMainTerminal
                    }, "application/json");

                // Ten retries with no wait give up to eleven back-to-back attempts while there is
                // no HTTP status or the body's success flag is not true. The last attempt's result
                // comes back either way.
                var result = RestClient.SafeExecute<ConnectResponse>(request, Logger, retryCount: 10, sleepSeconds: 0);
                var response = result.Data;
                // Replaces the body's success flag with the HTTP outcome. If no body was
                // deserialized, Data is null, this line throws, and the catch handles it.
                response.IsSuccess = result.IsSuccessful;

                return response;
            }
            catch (System.Exception e)
            {
                // Errors holds only the exception message, and IsSuccess keeps its default of
                // false.
                return new ConnectResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string> { e.Message })
                };
            }
        }

        public bool Disconnect(System.Exception exception = null)
        {
            try
            {
                var request = new RestRequest(ApiDisconnectPath, Method.Post);
                // The request always carries an error field, either the None marker or the
                // exception message.
                if (exception == null)
                {
                    request.AddJsonBody(new
                    {
                        error = NoneErrorValue
                    }, "application/json");
                }
                else
                {
                    request.AddJsonBody(new
                    {
                        error = exception?.Message
                    }, "application/json");
                }
                // There are no retries here. A failed call or an unreadable body leaves Data at
                // its default of false.
                var result = RestClient.Execute<bool>(request, Logger);

                return result.Data;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
