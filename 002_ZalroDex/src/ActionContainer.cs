/*
 * Groups a Grid and a StackLayout as two settable properties.
 */
using Xamarin.Forms;

namespace ZalroDex
{
    public class ActionContainer
    {
        public Grid ActionLayout { get; set; }
        public StackLayout ActionsPlaceholder { get; set; }
    }
}
