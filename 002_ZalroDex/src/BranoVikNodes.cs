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
    /// Node page like BranoVikSearchNodeResult, but with signed int counters.
    /// </summary>
    public class BranoVikNodes
    {
        public List<BranoVikNode> results { get; set; }
        public int from { get; set; }
        public int count { get; set; }
    }
}
