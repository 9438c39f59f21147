/*
 * Token response fields named as in OAuth 2.0, where expires_in is the access-token lifetime in
 * seconds.
 */
namespace ZalroDex
{
    public class OAuth2Token
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
        public string scope { get; set; }
        public string refresh_token { get; set; }
    }
}
