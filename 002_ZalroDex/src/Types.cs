/*
 * Defines shared enums and plain data structs: a preview status, a user relationship status, an
 * order record, and the nested key and subscription request payloads.
 */
using System;

namespace ZalroDex
{
    public enum PreviewState 
    {
        NO_PREVIEW = 0,
        ICON = 1,
        /// <summary>
        /// Values are 0, 1, 4, 7, 8 and 16; they are not consecutive, so any stored or
        /// transmitted number must match exactly.
        /// </summary>
        PREVIEW_NO_ICON = 4,
        PREVIEW = 7,
        COMPUTING = 8,
        ERROR = 16
    }

    /// <summary>
    /// Members have no explicit values, so they are numbered 0 to 4 in declaration order, and
    /// reordering them changes any stored numbers.
    /// </summary>
    public enum UserState
    {
        CONTACT,
        INVITED_BY_ME,
        INVITE_ME,
        STRANGER,
        BLOCKED
    }

    public struct Order
    {
        public int id;
        public int creationDate;
        public int startDate;
        public string currency;
        public int paidUntil;
        public string state;
        public string paymentProviderState;
        public int offerId;
        public Double amount;
    }

    public struct RsaKeysRequest
    {
        public String privateKey;
        public String publicKey;
        public DekInfoRequest dekInfo;
    }

    /// <summary>
    /// Holds RsaKeysRequest by value, so a default SubscribeRequest contains a default
    /// RsaKeysRequest with null strings, not a null reference.
    /// </summary>
    public struct SubscribeRequest
    {
        public String login;
        public String password;
        public String salt;
        public RsaKeysRequest rsaKeys;
        public String nodeKey;
        public String clue;
        public String email;
    }
}
