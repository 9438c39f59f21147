/*
 * Observable, titled list of contact users. GetSortedData returns a new list ordered for display
 * and does not reorder the collection itself.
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
    public class BranoVikContactUserCollection : ObservableCollection<BranoVikContactUser>
    {

        public string Title { get; private set; }

        /// <summary>
        /// Initializes a new instance of the BranoVikContactUserCollection class.
        /// </summary>
        public BranoVikContactUserCollection(string title)
        {
            this.Title = title;
        }

        /// <summary>
        /// Contacts whose node has a positive size come first, then those with no node or a zero or
        /// negative size, and each group is sorted by login. Example: b (size 5), a (no node) and c
        /// (size 2) split into [b, c] and [a], which gives b, c, a.
        /// </summary>
        public List<BranoVikContactUser> GetSortedData()
        {
            var notEmpty = new List<BranoVikContactUser>();
            var empty = new List<BranoVikContactUser>();
            var sorted = new List<BranoVikContactUser>();
            foreach (BranoVikContactUser contact in this.Items)
            {
                if (contact.node != null) {
                    if (contact.node.size > 0)
                    {
                        notEmpty.Add(contact);
                    }
                    else
                    {
                        empty.Add(contact);
                    }
                }
                else {
                    empty.Add(contact);
                }
            }
            // List.Sort is not stable, so contacts with equal logins may change order. A null
            // login on the calling side of CompareTo throws a NullReferenceException.
            notEmpty.Sort((firstObj, secondObj) => firstObj.login.CompareTo(secondObj.login));
            empty.Sort((firstObj, secondObj) => firstObj.login.CompareTo(secondObj.login));
            sorted.AddRange(notEmpty);
            sorted.AddRange(empty);
            return sorted;
        }
    }
}
