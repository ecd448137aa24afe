/*
 * Runs a RestSharp request synchronously and logs it when it fails. Execute blocks on ExecuteAsync
 * and keeps the response, or a response built from a thrown exception. The finally block then
 * builds request and response summaries, but only responses with an ErrorException are written to
 * the logger.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using RestSharp;
using Serilog;

namespace Awesome.Iiko.EvbeNor.Extensions
{
    internal static class RestClientExtensions
    {
        public static RestResponse<T> Execute<T>(this RestClient client, RestRequest request, ILogger logger = null)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Filled in by both the try and the catch, so the finally block has a response to
            // describe.
            RestResponse<T> logResponse = null;

            try
            {
                // Blocking on the async call lets synchronous callers such as the clients use it.
                // RestSharp normally reports transport errors in ErrorException instead of
                // throwing.
                RestResponse<T> response = client.ExecuteAsync<T>(request).GetAwaiter().GetResult();
                logResponse = response;
                return response;
            }
            catch (Exception exception)
            {
                // A thrown exception still gets a response object, so the finally block can log it
                // before the exception is rethrown.
                logResponse = new RestResponse<T>
                {
                    ErrorException = exception,
                    ErrorMessage = exception.Message
                };
                throw;
            }
            finally
            {
                // Parameters are grouped by type, and only the first body parameter's value is
                // kept as Body.
                var logRequest = new
                {
                    request.Resource,
                    Parameters = request.Parameters?.Where(i => i.Type == ParameterType.GetOrPost)
                        .ToDictionary(item => item.Name, item => item.Value),
                    QueryParams = request.Parameters?.Where(i => i.Type == ParameterType.HttpHeader)
                        .ToDictionary(item => item.Name, item => item.Value),
                    Body = request.Parameters?.Where(i => i.Type == ParameterType.RequestBody)
                        .ToDictionary(item => item.Name, item => item.Value).FirstOrDefault().Value
                };

                // Content that is not JSON, such as an HTML error page, is logged as it came.
                object content;
                try
                {
                    content = JsonConvert.DeserializeObject(logResponse?.Content ?? String.Empty);
                }
                catch (JsonException)
                {
                    content = logResponse?.Content;
                }

                var logResult = new
                {
                    StatusCode = logResponse?.StatusCode,
                    Content = content,
                    // Headers that repeat, such as several cookies, are joined into one value.
                    Headers = logResponse?.Headers?.GroupBy(item => item.Name)
                        .ToDictionary(group => group.Key, group => string.Join(", ", group.Select(item => item.Value))),
                    logResponse?.ErrorMessage,
                    ResponseUri = logResponse?.ResponseUri
                };

                const string template =
                    "{Method} {Path}{Query}\n\nRequest: {Request}\n\nResponse: {Response}";
                var method = request.Method.ToString().ToUpper();
                // BuildUri combines the base URI, resource and parameters; the path and the query
                // go into the log template separately.
                var path = client.BuildUri(request).AbsolutePath.ToString();
                var query = client.BuildUri(request).Query.ToString();
                var requestString = JsonConvert.SerializeObject(logRequest, Formatting.Indented);
                // The request dump is cut to 2000 characters, so a 3500-character dump logs only
                // its first 2000.
                requestString = requestString.Substring(0, requestString.Length > 2000 ? 2000 : requestString.Length);
                var resultString = JsonConvert.SerializeObject(logResult, Formatting.Indented);

                // An HTTP error status alone, with no ErrorException, logs nothing.
                if (logResponse.ErrorException != null)
                {
                    logger?.Error(logResponse.ErrorException,
                        template, method, path, query, requestString, resultString);
                }
            }
        }
    }
}
