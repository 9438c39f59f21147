/*
 * Builds the payload for inviting device contacts by email. Every invitee gets the same key,
 * obtained by RSA-decrypting the current user's nodeKey. The payload also carries one subject, a
 * message formatted with the login, and the UI language.
 */
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace ZalroDex { 
    class BranoVikInviteEmailRequest
    {
        public EmailKey[] emails;
        public string subject;
        public string message;
        public string lang;

        public BranoVikInviteEmailRequest(DeviceContact[] contacts, string subject, string message, string login)
        {
            var me = BranoVikClientController.GetInstance().me;
            var key = BranoVikCrypto.DecryptRsa(me.nodeKey);
            emails = new EmailKey[contacts.Length];
            for (int n = 0; n < contacts.Length; n++)
            {
                emails[n] = new EmailKey();
                emails[n].email = contacts[n].Email;
                emails[n].key = key;
            }
            this.subject = subject;
            // message is a composite format string in which {0} becomes the login. Stray braces in
            // it make string.Format throw a FormatException.
            this.message = string.Format(message, login);
            lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public struct EmailKey
        {
            public string email { get; set; }
            public string key { get; set; }
        }
    }
}
