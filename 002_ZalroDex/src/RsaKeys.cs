/*
 * Data record holding a public key, a private key, and an AES IV and salt, all as strings.
 */
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class RsaKeys
    {
        public string publicKey { get; set; }
        public string privateKey { get; set; }
        public string aesIv { get; set; }
        public string aesSalt { get; set; }
    }
}
