/*
 * Plain data record for an account reached through an external provider. It holds the provider
 * name and external id, the local integer user id, contact and profile details, and integer
 * creation and update dates.
 */
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class BranoVikAccount
    {
        public string externalId { get; set; }
        public string providerName { get; set; }
        public int userId { get; set; }
        public string email { get; set; }
        public string fullname { get; set; }
        public string profileUrl { get; set; }
        public int creationDate { get; set; }
        public int updateDate { get; set; }
        public string avatarUrl { get; set; }
        public string displayName { get; set; }
    }
}
