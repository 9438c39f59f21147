/*
 * Plain data holder for a user lookup: an exists flag plus id, login, avatar and icon.
 */
using Newtonsoft.Json;

namespace ZalroDex
{
    public class UserExists
    {
        public int id { get; set; }
        public string avatar { get; set; }
        public string icon { get; set; }
        public bool exists { get; set; }
        public string login { get; set; }
    }
}
