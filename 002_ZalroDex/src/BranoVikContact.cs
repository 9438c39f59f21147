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
    /// Links a BranoVikContactUser with per-contact flags. favorite and isNew stay null when the JSON
    /// omits them.
    /// </summary>
    public class BranoVikContact
    {
        public List<object> suggestedBy { get; set; }
        public string type { get; set; }
        public int creationDate { get; set; }
        public BranoVikContactUser user { get; set; }
        public bool? favorite { get; set; }
        public bool? isNew { get; set; }
        public string key { get; set; }
        public string initiator { get; set; }
    }
}
