/*
 * Holds the bearer token string an IOauth2AccessTokenProvider returns.
 */
namespace ObsaDex.CloudServices.Api.OAuth
{
    public class ObsaDexAccessToken
    {
        public string AccessToken { get; set; }
    }
}
