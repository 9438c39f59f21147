/*
 * One block of nodes for an owner id, with integer start and end bounds and counts of files and
 * folders.
 */
using System.Collections.Generic;
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class BranoVikEntry
    {
        public int ownerId { get; set; }
        public int start { get; set; }
        public int end { get; set; }
        public int nbFiles { get; set; }
        public int nbFolders { get; set; }
        public List<BranoVikNode> nodes { get; set; }
    }
}
