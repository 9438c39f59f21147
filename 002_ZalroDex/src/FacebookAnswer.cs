/*
 * Login answer data: a token, the linked account, the user record, and an Access holder with an
 * access_token string.
 */
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class Access
    {
        public string access_token { get; set; }
    }
    public class FacebookAnswer
    {
        public string token { get; set; }
        public BranoVikAccount account { get; set; }
        public BranoVikUser user { get; set; }
        public Access access { get; set; }
    }
}
