/*
 * A data holder for an invite type and its key.
 */
namespace ZalroDex
{
    class UserInvite
    {
        public string type { get; set; }
        public string key { get; set; }
    }
}
