/*
 * Adds a bearer Authorization header, built from the token provider, to each RestSharp request
 * that has none yet.
 */
using System.Linq;
using RestSharp;
using RestSharp.Authenticators;
using ObsaDex.CloudServices.Api.OAuth;

namespace ObsaDex.CloudServices.Api.RestSharp
{
    public class ObsaDexOAuthAuthenticator : IAuthenticator
    {
        private readonly IOauth2AccessTokenProvider _accessTokenProvider;

        public ObsaDexOAuthAuthenticator(IOauth2AccessTokenProvider accessTokenProvider)
        {
            _accessTokenProvider = accessTokenProvider;
        }

        public void Authenticate(IRestClient client, IRestRequest request)
        {
            // Names compare case-insensitively, so an Authorization parameter the caller set in
            // any casing is kept and no token is fetched.
            var hasAuthorization = request.Parameters.Any(p => p.Name.Equals("Authorization", System.StringComparison.OrdinalIgnoreCase));
            if (!hasAuthorization)
            {
                request.AddHeader("Authorization", "Bearer " + _accessTokenProvider.GetAccessToken().AccessToken);
            }
        }
    }
}
