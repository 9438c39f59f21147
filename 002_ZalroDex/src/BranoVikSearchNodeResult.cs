/*
 * Page of node search results with unsigned from and count fields, which cannot hold negative
 * values.
 */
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
    public class BranoVikSearchNodeResult
    {
        public List<BranoVikNode> results { get; set; }
        public uint from { get; set; }
        public uint count { get; set; }

    }
}
