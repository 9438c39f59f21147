using System.Collections.Generic;
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    /// <summary>
    /// Public profile of a user as seen by contacts. Also the base of BranoVikUser.
    /// </summary>
    public class BranoVikContactUser
    {
        public int id { get; set; }
        public string login { get; set; }
        public int creationDate { get; set; }
        public int lastConnectionDate { get; set; }
        public string activity { get; set; }
        public string country { get; set; }
        public string gender { get; set; }
        public string birthDate { get; set; }
        public string language { get; set; }
        public string description { get; set; }
        public string avatarUrl { get; set; }
        public string bigAvatarUrl { get; set; }
        public int contactCount { get; set; }
        public int maxContact { get; set; }
        public List<string> tags { get; set; }
        public string name { get; set; }
        public string isSeeder { get; set; }
        public string publicKey { get; set; }
        public BranoVikNode node { get; set; }
        public bool? isNew { get; set; }

        /// <summary>
        /// Merges from a BranoVikUser. activity, country, gender, birthDate, language, isSeeder and
        /// node keep their old value when other's is null. description, the avatar URLs, tags,
        /// name, publicKey and isNew are always overwritten, so a null there clears them.
        /// </summary>
        public void update(BranoVikUser other)
        {
            // id and login are copied unconditionally, so other must carry them.
            id = other.id;
            login = other.login;
            creationDate = other.creationDate;
            lastConnectionDate = other.lastConnectionDate;
            activity = (other.activity != null) ? other.activity : activity;
            country = (other.country != null) ? other.country : country;
            gender = (other.gender != null) ? other.gender : gender;
            birthDate = (other.birthDate != null) ? other.birthDate : birthDate;
            language = (other.language != null) ? other.language : language;
            description = other.description;
            avatarUrl = other.avatarUrl;
            bigAvatarUrl = other.bigAvatarUrl;
            contactCount = other.contactCount;
            maxContact = other.maxContact;
            tags = other.tags;
            name = other.name;
            isSeeder = (other.isSeeder != null) ? other.isSeeder : isSeeder;
            publicKey = other.publicKey;
            node = (other.node != null) ? other.node : node;
            isNew = other.isNew;
        }
    }
}
