/*
 * Builds the side menu from the signed-in user. MenuListData produces the fixed item list,
 * MenuViewCell renders each item with a bound icon, title and colours, and MenuListView owns
 * selection and recolouring. TransformationConvertor turns an item's IsIconRound flag into the
 * image transformation list, so only round items get a circle crop. MenuPage reads the
 * controller's current user, fixes its URLs and sets a newly built MenuListView as its content;
 * calling rebuild again replaces the whole menu.
 */
using Xamarin.Forms.Xaml;
using FFImageLoading;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Xamarin.Forms;
using System;
using System.Collections.Generic;

namespace ZalroDex
{
    /// <summary>
    /// Item order matters: the profile entry comes first because MenuListView selects index 0 at
    /// startup. It is followed by news, network, on-device content, invites, settings and help.
    /// </summary>
    public class MenuListData : List<MenuItem>
    {
        /// <summary>
        /// me must not be null, since its login and avatar URL are read straight away.
        /// </summary>
        public MenuListData(BranoVikUser me)
        {
            var item = new MenuItem();
            // Titles are upper-cased here, which matters to SelectItem(Page) because it compares
            // these strings to page titles exactly.
            item.Title = me.login.ToUpper();
            item.IconSourceOff = me.avatarUrl;
            item.IconSourceOn = me.avatarUrl;
            item.IconSource = me.avatarUrl;
            // Only this entry is flagged round, so only the avatar gets the circle transformation.
            item.IsIconRound = true;
            item.TargetType = typeof(DetailMePage);
            // The arguments come from a delegate, so the target page receives the same user object
            // that was captured when the list was built.
            item.TargetArgs = () => new object[] { me };
            item.BackgroundColor = Color.Transparent;
            item.TextColor = Color.White;
            Add(item);

            item = new MenuItem();
            item.Title = Translation.BranoVikLoc.News.ToUpper();
            item.IconSourceOff = "white_news.png";
            item.IconSourceOn = "menu_news.png";
            item.IconSource = "white_news.png";
            item.TargetType = typeof(NewsPage);
            item.BackgroundColor = Color.Transparent;
            item.TextColor = Color.White;
            Add(item);
            
            item = new MenuItem();
            item.Title = Translation.BranoVikLoc.MyNetwork.ToUpper();
            item.IconSourceOff = "white_group.png";
            item.IconSourceOn = "menu_group.png";
            item.IconSource = "white_group.png";
            item.TargetType = typeof(MyNetworkPage);
            item.BackgroundColor = Color.Transparent;
            item.TextColor = Color.White;
            Add(item);


            item = new MenuItem();
            item.Title = Translation.BranoVikLoc.OnThisDevice.ToUpper();
            item.IconSourceOff = "white_download.png";
            item.IconSourceOn = "menu_download.png";
            item.IconSource = "white_download.png";
            item.TargetType = typeof(OnThisDevicePage);
            item.BackgroundColor = Color.Transparent;
            item.TextColor = Color.White;
            Add(item);
            

            item = new MenuItem();
            item.Title = Translation.BranoVikLoc.InviteFriends.ToUpper();
            item.IconSourceOff = "white_mail.png";
            item.IconSourceOn = "menu_mail.png";
            item.IconSource = "white_mail.png";
            item.TargetType = typeof(InvitePage);
            item.BackgroundColor = Color.Transparent;
            item.TextColor = Color.White;
            Add(item);

            item = new MenuItem();
            item.Title = Translation.BranoVikLoc.Settings.ToUpper();
            item.IconSourceOff = "white_gear.png";
            item.IconSourceOn = "menu_gear.png";
            item.IconSource = "white_gear.png";
            item.TargetType = typeof(SettingsPage);
            item.BackgroundColor = Color.Transparent;
            // Settings and help use gray text instead of the white used by the entries above.
            item.TextColor = BranovikColor.GrayLight;
            Add(item);

            item = new MenuItem();
            item.Title = Translation.BranoVikLoc.Help.ToUpper();
            item.IconSourceOff = "white_help.png";
            item.IconSourceOn = "menu_help.png";
            item.IconSource = "white_help.png";
            item.TargetType = typeof(HelpPage);
            item.BackgroundColor = Color.Transparent;
            item.TextColor = BranovikColor.GrayLight;
            Add(item);
        }
    }

    public sealed class TransformationConvertor : IValueConverter
    {

        /// <summary>
        /// value must be a bool; true yields a one-element list holding a CircleTransformation, and
        /// false yields an empty list, meaning no transformation.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            bool check = (bool)value;
            if (check)
            {
                return new List<ITransformation>
                    { new CircleTransformation() };
            }
            else
            {
                return new List<ITransformation>();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo language)
        {
            // Reverses Convert: null or an empty list gives false, and a list with at least one
            // element gives true.
            var tr = value as List<ITransformation>;
            if (value == null)
                return false;
            if (tr.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    public class MenuViewCell : ViewCell
    {
        public MenuViewCell()
        {
            var cachedImage = new CachedImage();
            cachedImage.SetBinding(CachedImage.SourceProperty, new Binding () { Path = "IconSource" });
            // The converter turns the bool IsIconRound into the transformation list that
            // CachedImage expects.
            cachedImage.SetBinding(CachedImage.TransformationsProperty, new Binding () { Path = "IsIconRound", Converter = new TransformationConvertor() });
            var label = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = SizeHelper.FontNormal,
                FontAttributes = FontAttributes.Bold
            };

            label.SetBinding(Label.TextProperty, "Title");
            label.SetBinding(Label.TextColorProperty, "TextColor");

            View = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Padding   = new Thickness(SizeHelper.Margin, SizeHelper.MarginSmall),
                        Children =
                        {
                            cachedImage,
                        },
                    },
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            label
                        }
                    }
                }
            };
            // Binding the outer layout's background means a change to the item's BackgroundColor
            // recolours the whole row.
            View.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
        }
    }

    public class MenuListView : ListView
    {
        public List<MenuItem> Items { get; set; }

        public MenuListView(BranoVikUser me)
        {
            Items = new MenuListData(me);

            ItemsSource = Items;

            VerticalOptions = LayoutOptions.Start;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            SeparatorColor = Color.FromHex("24364c");
            SeparatorVisibility = SeparatorVisibility.None;
            RowHeight = SizeHelper.LineHeightMedium;
            // The list view binds to itself, while each row still takes its own MenuItem from
            // ItemsSource as its context.
            BindingContext = this;

            ItemTemplate = new DataTemplate (() =>
            {
                return new MenuViewCell ();
            });
            // The profile entry is selected before the handler is attached, so the explicit
            // OnItemSelected call below is what applies the initial colours.
            SelectedItem = Items[0];

            ItemSelected += OnItemSelected;
            OnItemSelected();
        }

        public bool SelectItem(MenuItem item)
        {
            SelectedItem = item;
            OnItemSelected();
            return true;
        }
        /// <summary>
        /// Finds the first item whose Title exactly equals the page's Title and selects it. It
        /// returns false and leaves the selection unchanged when nothing matches, so a page whose
        /// title differs only in letter case is not matched.
        /// </summary>
        public bool SelectItem(Page p)
        {
            foreach(var i in Items)
            {
                if (i.Title == p.Title)
                {
                    return SelectItem(i);
                }
            }
            return false;
        }

        public void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            OnItemSelected();
        }

        /// <summary>
        /// Walks every item, calling SetColors(true) on the selected one and SetColors(false) on
        /// the rest; if SelectedItem is null or not a MenuItem, every item gets false.
        /// </summary>
        public void OnItemSelected()
        {
            var selectedItem = SelectedItem as MenuItem;
            foreach (MenuItem item in ItemsSource)
            {
                if (item != selectedItem)
                    item.SetColors(false);
                else
                    item.SetColors(true);
            }
        }
    }

    public class MenuPage : ContentPage
    {
        public MenuListView Menu { get; set; }

        public MenuPage()
        {
            IconImageSource = "white_settings.png";
            Title = "menu";
            rebuild();
        }

        public void rebuild()
        {
            var me = BranoVikClientController.GetInstance().me;
            // URLs are fixed before the menu is built because the first menu item uses
            // me.avatarUrl as its icon.
            BranoVikClientController.FixContactUrls(me);

            // Each call creates a new MenuListView and replaces Content, so the previous menu's
            // selection is not carried over.
            Menu = new MenuListView(me);

            BackgroundColor = BranovikColor.BlueSky;

            var MainColumn = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                Children =
                {
                    Menu,
                }
            };
            Content = MainColumn;
        }
    }
}
