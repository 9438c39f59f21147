/*
 * Hosts the app's popover side menu and a detail area, and keeps the most recently constructed
 * instance in a static field for other code to reach. rebuildMenu installs a fresh MenuPage and
 * opens either the news page or the network page. Tapping a menu item builds the target page by
 * reflection, and each detail page is wrapped in a NavigationPage with the app's bar colors.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalroDex
{
    public class RootPage : MasterDetailPage
    {
        private static RootPage instance;

        /// <summary>
        /// Returns null until a RootPage has been constructed.
        /// </summary>
        public static MasterDetailPage GetInstance() { return instance; }

        /// <summary>
        /// When an instance already exists, showNews is ignored and the existing page is returned
        /// unchanged.
        /// </summary>
        public static RootPage createOrGet(bool showNews = false)
        {
            if (instance != null) return instance;
            return new RootPage(showNews);
        }

        private MenuPage menuPage;

        public RootPage(bool showNews = false)
        {
            // Each new RootPage replaces the static instance, even if one already existed.
            instance = this;
            MasterBehavior = MasterBehavior.Popover;
            NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");
            Xamarin.Forms.NavigationPage.SetTitleIconImageSource(this, "blanc.png");

            rebuildMenu(showNews);
           
        }

        /// <summary>
        /// Builds a new MenuPage on every call, so the ItemTapped handler is attached only to the
        /// new menu.
        /// </summary>
        public void rebuildMenu( bool showNews=false)
        {
            menuPage = new MenuPage();
            menuPage.Menu.ItemTapped += (sender, e) =>
            {
                NavigateTo(e.Item as MenuItem);
            };
            Master = menuPage;

            Page start = null;
            if (showNews)
            {
                start = new NewsPage();
            }
            else
            {
                start = new MyNetworkPage();
            }
            selectPage(start);
        }
        
        public void selectPage(Page p) { 

            Detail = new NavigationPage(p);
            Detail.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
            Detail.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            // Keeps the menu's selection in step with the page that was just shown.
            menuPage.Menu.SelectItem(p);

        }

        public void OnButtonSettingsClicked(object sender, EventArgs e)
        {
            var page = new SettingsPage();
            Detail = new NavigationPage(page);
            Detail.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
            Detail.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            // Closes the popover after switching; no menu item is selected for the settings page.
            IsPresented = false;

        }

        void NavigateTo(MenuItem menu)
        {
            menuPage.Menu.SelectedItem = menu;

            try
            {
                // The target page is built by reflection from the menu item's type and arguments;
                // a constructor throwing a no-network error (which reflection wraps) is reported
                // as such, and any other failure, including a missing matching constructor, gets
                // the generic alert.
                Page displayPage = (Page)Activator.CreateInstance(menu.TargetType, menu.TargetArgs());

                Detail = new NavigationPage(displayPage);

                // BranoVik colors
               Detail.SetValue(NavigationPage.BarBackgroundColorProperty, BranovikColor.BlueSky);
                Detail.SetValue(NavigationPage.BarTextColorProperty, Color.White);

            }
            catch (Exception error) when (error is BranoVikErrorNoNetwork || error.InnerException is BranoVikErrorNoNetwork)
            {

                BranoVikClientController.DisplayNoNetworkAlert(this);

            }
            catch (Exception error)
            {

                BranoVikClientController.DisplayUnknownError(this, error);
            }

            // Runs after success and after either catch, so the menu closes even when the page
            // could not be built and the previous detail stays shown.
            IsPresented = false;

        }
    }

}
