/*
 * Extends the contact profile with account data: keys, salt, emails, storage limits, the offer and
 * linked accounts. update merges another user field by field. Clone builds a fresh copy through
 * update. IsOverloaded compares the node size with maxStorage.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class BranoVikUser : BranoVikContactUser, IComparable<BranoVikContactUser>
    {

        /// <summary>
        /// Explicit implementation, so ordering by id is reached only through an
        /// IComparable&lt;BranoVikContactUser&gt; reference. A null value throws.
        /// </summary>
        int IComparable<BranoVikContactUser>.CompareTo (BranoVikContactUser value)
		{
            return this.id.CompareTo(value.id);
		}

        public string nodeKey { get; set; }
        public RsaKeys rsaKeys { get; set; }
        public string salt { get; set; }
        public string email { get; set; }
        public string nextEmail { get; set; }
        public int maxStorage { get; set; }
        public int standardMaxStorage { get; set; }
        public Int64 achievements { get; set; }
        public List<object> externalAccounts { get; set; }
        public int enticedUserCount { get; set; }
        public Offer offer { get; set; }
        public int adultStatus { get; set; }
        public string facebookToken { get; set; }
        public string autoSaveFolderId { get; set; }
        public int? orderId { get; set; }
        public int? unlimitedUntil { get; set; }

        /// <summary>
        /// Throws a NullReferenceException when offer is null. Otherwise it returns the offer's
        /// storage label.
        /// </summary>
        public string offerName()
        {
            return offer.offerName();
        }

        /// <summary>
        /// The base merge runs first, then the same rule applies to the account fields. Reference
        /// fields such as nodeKey, rsaKeys, email and offer keep their old value when other's is
        /// null. Value fields and the nullable orderId and unlimitedUntil are always copied.
        /// </summary>
        public void update(BranoVikUser other)
        {
            base.update(other);
            nodeKey = (other.nodeKey != null) ? other.nodeKey : nodeKey;
            rsaKeys = (other.rsaKeys != null) ? other.rsaKeys : rsaKeys;
            salt = (other.salt != null) ? other.salt : salt;
            email = (other.email != null) ? other.email : email;
            nextEmail = (other.nextEmail != null) ? other.nextEmail : nextEmail;
            maxStorage = other.maxStorage;
            standardMaxStorage = other.standardMaxStorage;
            achievements = other.achievements;
            externalAccounts = (other.externalAccounts != null) ? other.externalAccounts : externalAccounts;
            enticedUserCount = other.enticedUserCount;
            offer = (other.offer != null) ? other.offer : offer;
            adultStatus = other.adultStatus;
            facebookToken = (other.facebookToken != null) ? other.facebookToken : facebookToken;
            orderId = other.orderId;
            autoSaveFolderId = (other.autoSaveFolderId != null) ? other.autoSaveFolderId : autoSaveFolderId;
            unlimitedUntil = other.unlimitedUntil;
        }

        public BranoVikUser Clone()
        {
            // The clone shares objects such as rsaKeys, tags, node and offer with the source,
            // because update copies references.
            BranoVikUser clone = new BranoVikUser();
            clone.update(this);
            return clone;
        }

        public bool IsOverloaded()
        {
            // maxStorage is treated as gigabytes. The cast to long comes before the
            // multiplications, so the product does not overflow int; for example, 100 becomes
            // 107,374,182,400. A null node throws.
            return node.size > ((long)maxStorage) * 1024 * 1024 * 1024;
        }
    }
}
