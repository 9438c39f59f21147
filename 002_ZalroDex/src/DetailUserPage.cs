/*
 * Shows another user's avatar, login, activity, sharing status and optional description. It also
 * offers actions that depend on how the current user is linked to that user. The constructor
 * starts doAddActions without awaiting it, so the info rows are built first and the buttons appear
 * once invites and contacts have been fetched. Each button handler asks for confirmation and calls
 * the client controller only on OK. It reports a missing network or any other failure through the
 * controller's alert helpers.
 */
using System;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZalroDex{
	public class DetailUserPage : DetailPage {

		BranoVikContactUser user;

        /// <summary>
        /// The three lists are fetched one after another, and the checks run in a fixed order:
        /// incoming invites, then outgoing invites, then contacts. The first id match wins, so a
        /// user found in several lists gets the earliest state.
        /// </summary>
        async Task<UserState> GetUserConnection() {
            
			// The two invite requests differ only in their second argument.
			var invitesIn = await BranoVikClientController.GetInstance().GetInvites(this, true, false);
			var invitesOut = await BranoVikClientController.GetInstance().GetInvites(this, false, false);
            var contacts = await BranoVikClientController.GetInstance().GetContacts(this, false);

            // return user state
            foreach(var invite in invitesIn){
                // Users are matched by id alone, not by login or any other field.
                if(invite.user.id == user.id) return UserState.INVITE_ME;
            }
            foreach(var invite in invitesOut){
                if(invite.user.id == user.id) return UserState.INVITED_BY_ME;
            }
            foreach(var contact in contacts){
                if(contact.user.id == user.id) return UserState.CONTACT;
            }

            // An id absent from all three lists is treated as a stranger.
            return UserState.STRANGER;
        }

	    /// <summary>
	    /// This is async void and is started from the constructor, so every exception must be
	    /// caught here. If a fetch fails, no buttons are added at all, including Report.
	    /// </summary>
	    private async void doAddActions(){
			try{ 
				UserState state = await GetUserConnection(); // Get user's state (Stranger, contact, invited...)
				switch(state){
					case UserState.CONTACT:
						// Only contacts get their action through addBottomAction; every other
						// state uses addAction.
						addBottomAction("white_delete.png", Translation.BranoVikLoc.Delete).onTap(() => OnButtonRemoveClicked());
                        break;
                    case UserState.INVITED_BY_ME:
                        addAction("white_delete.png", Translation.BranoVikLoc.DeclineInvite).onTap(() => OnButtonDeclineClicked());
                        break;
					case UserState.INVITE_ME:
						addAction("green_validate.png", Translation.BranoVikLoc.AcceptInvite).onTap(() => OnButtonAcceptClicked());
						addAction("red_cancel.png", Translation.BranoVikLoc.DeclineInvite).onTap(() => OnButtonDeclineClicked());
						addAction("white_remove_user.png", Translation.BranoVikLoc.Block).onTap(() => OnButtonBlockClicked());
						break;
					case UserState.STRANGER:
						addAction("white_mail.png", Translation.BranoVikLoc.Invite).onTap(() => OnButtonInviteClicked());
                        addAction("white_remove_user.png", Translation.BranoVikLoc.Block).onTap(() => OnButtonBlockClicked());
						break;
                    // A blocked user gets no state-specific button and falls through to the shared
                    // Report action.
                    case UserState.BLOCKED:
                        break;
				}
                // Report is added after the switch, so every state that is fetched successfully
                // ends up with it.
                addAction("white_flag.png", Translation.BranoVikLoc.Report).onTap(() => OnButtonReportClicked());
			} catch(BranoVikErrorNoNetwork){
				BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				BranoVikClientController.DisplayUnknownError(this, ex); 
			}
		}

		public DetailUserPage(BranoVikContactUser user)
		: base(user.bigAvatarUrl, user.login){

			this.user = user;
			// This is not awaited, so the constructor continues at once, and the buttons are added
			// later, after the info rows.
			doAddActions();

			// The comparison is exact and case-sensitive; any other value, null included, shows
			// the not-recently-connected row.
			if(user.activity == "VERY_ACTIVE"){
				addInfo(Translation.BranoVikLoc.RecentlyConnected);
			} else {
				addInfo(Translation.BranoVikLoc.NotRecentlyConnected);
			}

			// Only the exact string YES counts as sharing; anything else shows the share-nothing
			// row.
			if(user.isSeeder == "YES"){
				addInfo(Translation.BranoVikLoc.ShareFiles);
			} else {
				addInfo(Translation.BranoVikLoc.ShareNothing);
			}

            // Description
            if (this.user.description != null && !this.user.description.Equals("")) {
                addInfo(Translation.BranoVikLoc.Description);
                // The -10 top padding shifts the description label upward.
                this.DetailContent.Padding = new Thickness(20, -10, 15, 0);
                this.DetailContent.Children.Add(new Label {
                    TextColor = BranovikColor.GrayTxt,
                    FontSize = SizeHelper.FontNormal,
                    Text = this.user.description,
                });
            }
		}


		public async void OnButtonInviteClicked() {
			try{ 
				string msg = Translation.BranoVikLoc.Invite + " " + this.user.login;
				string msg2 = Translation.BranoVikLoc.WarnInvite;

				// Choosing Cancel makes answer false, so nothing is sent and no message is shown.
				var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
				if(answer){
					await BranoVikClientController.GetInstance().InviteUser(this, user);
				}
			} catch(BranoVikErrorNoNetwork){
				 BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				 BranoVikClientController.DisplayUnknownError(this, ex);
			}
		}

		public async void OnButtonAcceptClicked() {
			try{ 
				string msg = Translation.BranoVikLoc.AcceptInvite + " " + this.user.login;
				string msg2 = Translation.BranoVikLoc.WarnAcceptInvite;

				var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
				if(answer){
					// Acceptance happens only after confirmation, and the page's buttons stay as
					// they were.
					await BranoVikClientController.GetInstance().AcceptInvite(this, user);
				}
			} catch(BranoVikErrorNoNetwork){
				 BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				 BranoVikClientController.DisplayUnknownError(this, ex); 
			}
		}

		public async void OnButtonDeclineClicked() {
			try{ 
				string msg = Translation.BranoVikLoc.DeclineInvite + " " + this.user.login;
				string msg2 = Translation.BranoVikLoc.WarnDeclineInvite;

				var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
				if(answer){
					// The same handler serves both the outgoing and incoming decline buttons.
					await BranoVikClientController.GetInstance().DeclineInvite(this, user);
				}
			} catch(BranoVikErrorNoNetwork){
				BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				BranoVikClientController.DisplayUnknownError(this, ex);
			}
		}

		public async void OnButtonBlockClicked() {
			try{ 
				string msg = Translation.BranoVikLoc.Block + " " + this.user.login;
				string msg2 = Translation.BranoVikLoc.WarnBlockUser;

				var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
				if(answer){
					// The block request sends the whole user object, not just its id.
					await BranoVikClientController.GetInstance().BlockUser(this, user);
				}
			} catch(BranoVikErrorNoNetwork){
				 BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				 BranoVikClientController.DisplayUnknownError(this, ex); 
			}
		}

		public async void OnButtonRemoveClicked() {
			try{ 
				string msg = Translation.BranoVikLoc.Delete + " " + this.user.login;
				string msg2 = Translation.BranoVikLoc.WarnDeleteUser;

				var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
				if(answer){
					// Removal goes by id. The contact list is then fetched again, with true
					// instead of the false used in GetUserConnection, before the page is popped.
					// If either call throws, the page stays open.
					await BranoVikClientController.GetInstance().DeleteContactById(this, user.id);
					await BranoVikClientController.GetInstance().GetContacts(this, true);
					await Navigation.PopAsync();
				}
			} catch(BranoVikErrorNoNetwork){
				 BranoVikClientController.DisplayNoNetworkAlert(this, false);
			} catch(Exception ex){
				 BranoVikClientController.DisplayUnknownError(this, ex);
			}
		}

        public async void OnButtonReportClicked() {
            try {
                string msg = Translation.BranoVikLoc.Report + " " + this.user.login;
                string msg2 = Translation.BranoVikLoc.WarnReportUser;

                var answer = await DisplayAlert(msg, msg2, Translation.BranoVikLoc.OK, Translation.BranoVikLoc.Cancel);
                if (answer) {
                    // The report is sent only after confirmation, and it is the one action offered
                    // in every successfully loaded state.
                    await BranoVikClientController.GetInstance().ReportUser(this, user);
                }
            } catch (BranoVikErrorNoNetwork) {
                BranoVikClientController.DisplayNoNetworkAlert(this, false);
            } catch (Exception ex) {
                BranoVikClientController.DisplayUnknownError(this, ex);
            }
        }
    }
}
