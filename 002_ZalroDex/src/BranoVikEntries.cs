using System.Collections.Generic;
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;
using System.Linq;

namespace ZalroDex
{
    /// <summary>
    /// Holds several BranoVikEntry blocks with an overall from and to bound.
    /// </summary>
    public class BranoVikEntries
    {
        public List<BranoVikEntry> entries { get; set; }
        public int from { get; set; }
        public int to { get; set; }
    }
}
