using System.Threading.Tasks;

namespace ObsaDex.CloudServices.Api.OAuth
{
    /// <summary>
    /// Supplies the bearer token sent with every storage request; the library's caller hands one in.
    /// </summary>
    public interface IOauth2AccessTokenProvider
    {
        ObsaDexAccessToken GetAccessToken();
        Task<ObsaDexAccessToken> GetAccessTokenAsync();
    }
}
