/*
 * Shows one contact's profile on the shared detail layout and offers browse, delete and report
 * actions for it. The constructor builds every row once from the given contact. Name and birth
 * date rows appear only for non-empty strings, and the size row is bound to the contact's node
 * through the inherited NodeSizeConverter. Each tap handler is async void, so it catches its own
 * errors: BranoVikErrorNoNetwork shows the no-network alert and anything else shows the generic
 * error. Deleting also reloads a MyNetworkPage found directly below before this page is popped.
 */
using System;
using Xamarin.Forms;

namespace ZalroDex
{
    public class DetailContactPage : DetailPage
    {

        /// <summary>
        /// The contact shown, kept so the tap handlers can still reach its id and login after
        /// construction.
        /// </summary>
        private BranoVikContactUser user;

        /// <summary>
        /// The base receives the large avatar URL as the header image and the login as the title.
        /// user must be non-null, because its members are read before the constructor body runs.
        /// </summary>
        public DetailContactPage(BranoVikContactUser user) : base( user.bigAvatarUrl, user.login)
        {
            this.user = user;

            // Browsing needs a node that holds files, so a contact with no node, or with nbFiles
            // of 0, gets no browse action. Delete and report are added at the bottom in every
            // case.
            if (this.user.node != null && this.user.node.nbFiles > 0)
            {
                DetailAction browseAction = addAction("white_browse.png", Translation.BranoVikLoc.Browse);
                browseAction.onTap(() => { OnButtonBrowseClicked(); });
            }
            DetailAction delAction = addBottomAction("white_delete.png", Translation.BranoVikLoc.Delete);
            delAction.onTap(() => { OnButtonDeleteClicked();});
            DetailAction reportAction = addBottomAction("white_flag.png", Translation.BranoVikLoc.Report);
            reportAction.onTap(() => { OnButtonReportClicked(); });

            if (this.user.name != null && !this.user.name.Equals(""))
            {
                Label nameLabel = addInfo(Translation.BranoVikLoc.Name);
                nameLabel.Text = this.user.name;
            }
            if (this.user.birthDate != null && !this.user.birthDate.Equals(""))
            {
                Label birthLabel = addInfo(Translation.BranoVikLoc.BirthDate);
                birthLabel.Text = this.user.birthDate;
            }
            if (this.user.node != null)
            {
                Label sizeLabel = addInfo(Translation.BranoVikLoc.Size);
                // Bound rather than set once, so the size text goes through NodeSizeConverter with
                // the node as its source.
                sizeLabel.SetBinding(Label.TextProperty, new Binding { Source = this.user.node, Converter = NodeSizeConverter });
            }
            // The Description header row gets no value of its own; the text goes into a separate
            // full-width label added below it, after the content padding is set.
            Label description = addInfo(Translation.BranoVikLoc.Description);
            DetailContent.Padding = new Thickness(20, 0, 15, 0);
            DetailContent.Children.Add(new Label { TextColor = BranovikColor.GrayTxt, FontSize = SizeHelper.FontBig, Text =  this.user.description});


        }

        public async void OnButtonBrowseClicked()
        {
            try
            {
                // Loads the contact's node again through the client controller, using the
                // contact's id as a string, rather than reusing user.node, and then pushes a node
                // page for it.
                BranoVikNode node = await BranoVikClientController.GetInstance().GetNodeById(this, user.id.ToString(), false);
                ContentPage newPage = new BranoVikNodePage(node);
                await this.Navigation.PushAsync(newPage);
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception x)
            {
                BranoVikClientController.DisplayUnknownError(this, x);
            }
        }

        public async void OnButtonDeleteClicked()
        {
            try
            {
                // Nothing is sent unless the user confirms; Cancel makes DisplayAlert return
                // false.
                bool confirm = await DisplayAlert(Translation.BranoVikLoc.Delete + " " + user.login, Translation.BranoVikLoc.WarnDeleteUser, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
                if (confirm)
                {
                    await BranoVikClientController.GetInstance().DeleteContactById(this, user.id);
                    // After deleting, a MyNetworkPage just below this page is reloaded before
                    // popping, so the list no longer shows the removed contact.
                    int nbPages = Navigation.NavigationStack.Count;
                    // Index nbPages - 2 is the page just beneath this one, and the nbPages > 1
                    // check keeps it in range. For example, a stack of 3 pages inspects index 1,
                    // and a stack of 1 skips the check.
                    if (nbPages > 1 && Navigation.NavigationStack[nbPages - 2] is MyNetworkPage)
                    {
                        // Awaited so the list is reloaded before the pop reveals it.
                        await (Navigation.NavigationStack[nbPages - 2] as MyNetworkPage).RetrieveData(false);
                    }
                    await Navigation.PopAsync();
                }
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception x)
            {
                BranoVikClientController.DisplayUnknownError(this, x);
            }
        }

        public async void OnButtonReportClicked()
        {
            try
            {
                bool confirm = await DisplayAlert(Translation.BranoVikLoc.Report + " " + user.login, Translation.BranoVikLoc.WarnReportUser, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
                if (confirm)
                {
                    // Sends the whole contact object, whereas delete sends only the id. The page
                    // stays open after the report.
                    await BranoVikClientController.GetInstance().ReportUser(this, user);
                }
            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this);
            }
            catch (Exception x)
            {
                BranoVikClientController.DisplayUnknownError(this, x);
            }
        }
    }
}
