/*
 * Wraps RestSharp calls so that each request is timed and logged, and transport exceptions come
 * back as data instead of being thrown. Execute and Execute<T> turn an exception into a response
 * carrying ErrorException. ExecuteToLog then writes one log entry per call from a finally block.
 * SafeExecute puts a Polly retry policy over Execute<T> and repeats the request while no HTTP
 * status came back or the body's success flag is not true.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using QuaneFen.Models;
using Polly;
using RestSharp;
using Serilog;

namespace QuaneFen.Extensions
{
    public static class RestClientExtensions
    {
        /// <summary>
        /// Picks one of three log shapes: a bare failure line when there is no response; an error
        /// line with request and response details, or a short timeout line, when the call failed;
        /// an information entry on success. An exception raised while building the entry, such as
        /// ToDictionary meeting two parameters with the same name, is logged rather than passed on.
        /// </summary>
        private static void ExecuteToLog(RestClient client, RestRequest request, RestResponse response, ILogger logger, Stopwatch stopwatch)
        {
            try
            {
                var logRequest = new
                {
                    request.Resource,
                    Parameters = request.Parameters?.Where(i => i.Type == ParameterType.GetOrPost)
                                    .ToDictionary(item => item.Name, item => (object)item.Value),
                    Body = request.Parameters?.Where(i => i.Type == ParameterType.HttpHeader)
                        .ToDictionary(item => item.Name, item => (object)item.Value)
                };

                // Elapsed comes from the caller's stopped stopwatch, so it covers the request and
                // any exception handling before the finally block.
                var resource = new
                {
                    Elapsed = stopwatch.Elapsed,
                    response?.StatusCode,
                    response?.Content,
                    response?.ErrorMessage,
                    response?.ResponseUri
                };

                if (response == null)
                {
                    logger?.Error("{Method} {AbsolutePath} failed.",
                        request.Method,
                        client.BuildUri(request).AbsolutePath);
                }
                else if (response.ErrorException != null || !response.IsSuccessful)
                {
                    // The check compares exact types, so only a plain TaskCanceledException gets
                    // the short timeout line, with no payload details.
                    if (response.ErrorException?.GetType() == typeof(TaskCanceledException))
                    {
                        logger.Error("{Method} {AbsolutePath} failed: Response timed out.",
                            request.Method,
                            client.BuildUri(request).AbsolutePath);
                    }
                    else
                    {
                        logger.Error(response.ErrorException, "{Method} {AbsolutePath} failed.\n" +
                                                        "{@Request}\n" +
                                                        "{@Response}",
                            request.Method,
                            client.BuildUri(request).AbsolutePath,
                            logRequest,
                            resource);
                    }
                }
                else
                {
                    logger?.Information(response.ErrorException, "{Method} {AbsolutePath}\n" +
                                                                 "{@Request}\n" +
                                                                 "{@Response}",
                        request.Method,
                        client.BuildUri(request).AbsolutePath,
                        logRequest,
                        resource);
                }
            }
            catch (System.Exception exception)
            {
                logger?.Error(exception, exception.Message);
            }
        }

        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (request == null) throw new ArgumentNullException(nameof(request));

            RestResponse<T> response = null;
            var stopwatch = Stopwatch.StartNew();

            try
            {
                // The assignment inside the return lets the finally block see the response and log
                // it.
                return response = client.Execute<T>(request);
            }
            catch (System.Exception exception)
            {
                // The response built from an exception has status 0 and no data, which SafeExecute
                // treats as a failure to retry.
                return response = new RestResponse<T>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        public static RestResponse Execute(this RestClient client, RestRequest request, ILogger logger)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));
            if (request == null) throw new ArgumentNullException(nameof(request));

            RestResponse response = null;
            var stopwatch = Stopwatch.StartNew();

            try
            {
                // Same flow as Execute<T>, without deserializing the body.
                return response = client.Execute(request);
            }
            catch (System.Exception exception)
            {
                return response = new RestResponse
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
            }
            finally
            {
                stopwatch.Stop();
                ExecuteToLog(client, request, response, logger, stopwatch);
            }
        }

        /// <summary>
        /// retryCount counts retries, not attempts, so the defaults allow up to six tries one
        /// second apart. Status 0, a null Data or a success flag that is not true all count as
        /// failure. Once retries run out, the policy returns the last response instead of throwing.
        /// A null request isn't checked here: the inner Execute&lt;T&gt; throws
        /// ArgumentNullException, and this policy doesn't handle it.
        /// </summary>
        public static RestResponse<T> SafeExecute<T>(this RestClient client, RestRequest request, ILogger logger, int retryCount = 5, int sleepSeconds = 1)
            where T : ResponseBase
        {
            if (client == null) throw new ArgumentNullException(nameof(client));

            return Policy
                .HandleResult<RestResponse<T>>(item => item.StatusCode == 0)
                .OrResult(item => item.Data?.IsSuccess != true)
                .WaitAndRetry(retryCount, item => TimeSpan.FromSeconds(sleepSeconds),
                    (restResponse, timeSpan, retryNumber, context) =>
                    {
                        // Runs before each wait, so the log records the failed attempt's status,
                        // address and raw body.
                        logger.Information("Request failed. HttpStatusCode={StatusCode}. " +
                                           "Waiting {TimeSpan} before retrying. " +
                                           "Attempt number {RetryNumber}. " +
                                           "Uri={ResponseUri}; " +
                                           "RequestResponse={Content}",
                            restResponse.Result.StatusCode,
                            timeSpan,
                            retryNumber,
                            restResponse.Result.ResponseUri,
                            restResponse.Result.Content);
                    })
                .Execute(() => client.Execute<T>(request, logger));
        }
    }
}
