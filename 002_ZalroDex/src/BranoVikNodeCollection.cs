/*
 * Observable list of nodes with a group title and an optional avatar URL. GetSortedData returns a
 * name-ordered copy.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using ZalroDex;
using Newtonsoft.Json;
using Xamarin.Forms;
using Translation;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace ZalroDex
{
    public class BranoVikNodeCollection : ObservableCollection<BranoVikNode>
    {
        /// <summary>
        /// Gets the avatar url for this group
        /// </summary>
        public string AvatarUrl { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BranoVikNodeCollection class.
        /// </summary>
        public BranoVikNodeCollection(string title, string avatarUrl = null)
        {
            this.Title = title;
            this.AvatarUrl = avatarUrl;
        }

        public List<BranoVikNode> GetSortedData()
        {
            // Items is copied first, so sorting raises no change notifications and leaves the
            // collection's own order untouched. A null name on the calling side of CompareTo
            // throws.
            var sorted = new List<BranoVikNode>(this.Items);
            sorted.Sort((firstObj, secondObj) => firstObj.name.CompareTo(secondObj.name));
            return sorted;
        }
    }
}
