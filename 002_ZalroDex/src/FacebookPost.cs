/*
 * A data holder for the token, text and link fields of a Facebook post.
 */
namespace ZalroDex
{
    class FacebookPost
    {
        public string accessToken { get; set; }
        public string message { get; set; }
        public string link { get; set; }
        public string picture { get; set; }
        public string name { get; set; }
        public string caption { get; set; }
        public string description { get; set; }
    }
}
