/*
 * Data record for a storage offer. offerName turns the storage amount into a display label.
 */
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class Offer
    {
        public int id { get; set; }
        public string state { get; set; }
        public string duration { get; set; }
        public int storage { get; set; }
        public string billing { get; set; }
        public int amount { get; set; }
        public string currency { get; set; }
        public bool isApple { get; set; }

        /// <summary>
        /// Only the exact storage values 1, 100, 1024, 2048 and 10240 map to a BranoVikLoc string.
        /// Any other value falls back to the number plus " GB", so 500 gives "500 GB".
        /// </summary>
        public string offerName()
        {
            if (storage == 1024)
            {
                return BranoVikLoc.Offer1TB;
            }
            else if (storage == 10240)
            {
                return BranoVikLoc.Offer10TB;
            }
            else if (storage == 2048)
            {
                return BranoVikLoc.Offer2TB;
            }
            else if (storage == 100)
            {
                return BranoVikLoc.Offer100GB;
            }
            else if (storage == 1)
            {
                return BranoVikLoc.Offer1GB;
            }

            return storage + " GB";
        }
    }
}
