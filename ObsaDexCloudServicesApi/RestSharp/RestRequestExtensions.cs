/*
 * Extension methods that get an access token asynchronously, put it on a RestSharp request as a
 * bearer Authorization header, then run the request, all as one task. The plain and generic
 * overloads take the same steps; the generic one also deserializes the response into T. Faults
 * from the token fetch or from the request pass through ContinueAndPropagateExceptions to the
 * returned task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using ObsaDex.CloudServices.Api.OAuth;
using ObsaDex.CloudServices.Sdk.Common;

namespace ObsaDex.CloudServices.Api.RestSharp
{
    public static class RestRequestExtensions
    {
        public static Task<IRestResponse> AuthenticateAndExecuteTaskAsync(this IRestClient client, IRestRequest request,
            IOauth2AccessTokenProvider accessTokenProvider)
        {
            // With no provider, a task that yields a null token keeps the chain the same shape,
            // and the request then runs without a header.
            var accessTokenProviderTask = accessTokenProvider != null
                                              ? accessTokenProvider.GetAccessTokenAsync()
                                              : Task.Factory.StartNew(() => (ObsaDexAccessToken)null);

            // The continuation itself returns a task, so Unwrap turns the result into a single
            // task for the response.
            return accessTokenProviderTask.ContinueAndPropagateExceptions(token =>
            {
                var hasAuthorization = request.Parameters.Any(p => p.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase));

                // An Authorization parameter already on the request, in any casing, is left
                // untouched.
                if (token != null && !hasAuthorization)
                {
                    request.AddHeader("Authorization", "Bearer " + token.AccessToken);
                }

                var restResponse = client.ExecuteTaskAsync(request);

                return restResponse.ContinueAndPropagateExceptions(response => response);

            }).Unwrap();
        }

        public static Task<IRestResponse<T>> AuthenticateAndExecuteTaskAsync<T>(this IRestClient client, IRestRequest request,
            IOauth2AccessTokenProvider accessTokenProvider) where T : new()
        {
            var accessTokenProviderTask = accessTokenProvider != null
                                              ? accessTokenProvider.GetAccessTokenAsync()
                                              : Task.Factory.StartNew(() => (ObsaDexAccessToken)null);

            return accessTokenProviderTask.ContinueAndPropagateExceptions(token =>
            {
                var hasAuthorization = request.Parameters.Any(p => p.Name.Equals("Authorization", StringComparison.OrdinalIgnoreCase));

                if (token != null && !hasAuthorization)
                {
                    request.AddHeader("Authorization", "Bearer " + token.AccessToken);
                }

                var restResponse = client.ExecuteTaskAsync<T>(request);

                return restResponse.ContinueAndPropagateExceptions(response => response);

            }).Unwrap();
        }
    }
}
