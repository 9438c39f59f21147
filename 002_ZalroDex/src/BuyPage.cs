/*
 * Builds the offers screen, which shows the user's current plan and then either a way to buy or a
 * note that an active subscription must be cancelled first. The constructor gets the in-app
 * purchase service, starts a background lookup of the localized monthly price, and calls
 * CreatePage. CreatePage builds the scroll layout around two stacks: updateOrderStatus fills
 * stkOrders through AddOrderBlock and fills stkBuy with the buy or cancel content. Purchase and
 * restore clicks call Lock and subscribe OnIAPComplete, which unsubscribes itself and calls Unlock
 * once the store reports back. A successful cancellation refreshes the user and rebuilds the page
 * by calling CreatePage again.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Translation;
using Xamarin.Forms;

namespace ZalroDex
{
    /// <summary>
    /// Page for viewing, buying, restoring and cancelling the premium offer, built on the
    /// busy-state page base that supplies Lock, Unlock and Prepare.
    /// </summary>
    public class BuyPage : BusyContentPage
    {
        /// <summary>
        /// Purchase service taken from the client controller; OnIAPComplete is attached to its
        /// OnEventComplete event only for the length of one buy or restore.
        /// </summary>
        private IIAP iap;
            
        /// <summary>
        /// Holds either the buy button with the legal notice, or the cancel-first message when the
        /// user has a live subscription; CreatePage replaces it on each rebuild.
        /// </summary>
        private StackLayout stkBuy;
        /// <summary>
        /// Holds one card per order plus a spacer after each; CreatePage replaces it on each
        /// rebuild.
        /// </summary>
        private StackLayout stkOrders;
        /// <summary>
        /// Monthly price label, kept as a field so the async price lookup can rewrite its text
        /// after the page exists.
        /// </summary>
        private Label monthlyLabel;

        public BuyPage() : base(true)
        {
            // Bindings on this page and on monthlyLabel resolve against the page itself.
            BindingContext = this;

            iap = BranoVikClientController.GetInstance().IAP();

            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetTitleIconImageSource(this, "blanc.png");

            Title = BranoVikLoc.Offers.ToUpper();
            BackgroundColor = BranovikColor.GrayLight;

            monthlyLabel = new Label { TextColor = BranovikColor.GrayTxt, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, BindingContext = this };
            // Placeholder price shown until the store lookup below returns; if the lookup finds no
            // matching product, the placeholder stays.
            monthlyLabel.Text = string.Format(BranoVikLoc.Premium1monthWithPrice, "some €");

            // async function to replace monthlyLabeltext with correct user localzed price
            AsyncHelper.execAsync(async Page =>
            {
                // Both product identifiers are treated as the one-month offer; when both appear in
                // the list, the one that comes later sets the label.
                List<Product> products = await iap.ListProduct();
                foreach (Product p in products)
                {
                    if (p.ProductIdentifier == "gg.branovik.1m" || p.ProductIdentifier == "gg.branovik.premium_200_30")
                    {
                        monthlyLabel.Text = string.Format(BranoVikLoc.Premium1monthWithPrice, p.FormattedPrice);
                    }
                }
            }, this, false);
            
            // Runs without waiting for the price lookup, so the page can display before the store
            // answers.
            CreatePage();
        }

        /// <summary>
        /// Rebuilds all page content from the cached user held by the client controller; it is
        /// called again after a cancellation, once RefreshMe has updated that user.
        /// </summary>
        private void CreatePage()
        {
            BranoVikUser me = BranoVikClientController.GetInstance().me;
            Offer current = me.offer;

            // The offer used for the storage label comes from the controller's AndroidOffer and
            // replaces the user's own offer read just above.
            current = BranoVikClientController.GetInstance().AndroidOffer;

            stkOrders = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Spacing = 0 };
            CachedImage l2 = new CachedImage() { Aspect = Aspect.AspectFit, Scale = 0.8, Source = ImageSource.FromFile("orange_see.png") };
            CachedImage l5 = new CachedImage() { Aspect = Aspect.AspectFit, Scale = 0.8, Source = ImageSource.FromFile("orange_download2.png") };
            CachedImage l8 = new CachedImage() { Aspect = Aspect.AspectFit, Scale = 0.8, Source = ImageSource.FromFile("orange_storage.png") };
            Label l3 = new Label { Text = BranoVikLoc.DownloadUnlimited, TextColor = BranovikColor.BlueLightTxt, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            Label l6;
            // Storage values of 10240 or more are labelled unlimited instead of being shown as an
            // amount.
            if (current.storage >= 10240)
            {
                l6 = new Label { Text = BranoVikLoc.StorageUnlimited, TextColor = BranovikColor.BlueLightTxt, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            }
            else
            {
                int quotaValue = current.storage;
                // Integer division comes before the multiply, so any remainder below 1024 is
                // dropped: 5120 becomes 5 * 1000 = 5000, and 1536 becomes 1000.
                if (current.storage >= 1024)
                {
                    quotaValue = current.storage / 1024 * 1000;
                }
                l6 = new Label { Text = string.Format(BranoVikLoc.StorageQtty, quotaValue), TextColor = BranovikColor.BlueLightTxt, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            }

            stkBuy = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Spacing = SizeHelper.MarginSmall, BackgroundColor = Color.Transparent };

            stckMain = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            Padding = SizeHelper.Margin,
                            Spacing = 0,
                            Children =
                            {
                                stkOrders,
                                stkBuy
                            }
                        }
                    }
                }
            };


            // Prepare comes from the page base; updateOrderStatus is async void, so CreatePage
            // returns before the order cards and buy content are filled in.
            Prepare();
            updateOrderStatus();
        }

        /// <summary>
        /// Adds one order card to stkOrders: a gray header naming the current or next offer, then a
        /// white body with storage, dates and a cancel button. isUnlimited decides whether an end
        /// date appears, and the button works only when the order is both unlimited and a
        /// subscription.
        /// </summary>
        private void AddOrderBlock(bool isCurrentOffer, string offerName, long maxStorage, bool isUnlimited, bool isSubscription, DateTime endDate, DateTime startDate)
        {
            long dispMaxSto = maxStorage;
            if (maxStorage >= 1024) // To avoid unintended 1099.512TB
            {
                // Same truncating scale as in CreatePage: 2048 becomes 2000, which the check below
                // shows as 2 TB.
                dispMaxSto = maxStorage / 1024 * 1000;
            }
            Label l = new Label { HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            if (isCurrentOffer)
            {
                l.Text = string.Format(BranoVikLoc.CurrentOffer, offerName);
            }
            else
            {
                l.Text = string.Format(BranoVikLoc.NextOffer, offerName);
            }
            Label m = new Label { TextColor = BranovikColor.GrayTxt, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            // Values of 1000 and up are shown in TB, using integer division: 2000 gives 2 and 2999
            // gives 2.
            if (dispMaxSto > 999)
            {
                m.Text = string.Format(BranoVikLoc.StorageQttyTB, dispMaxSto / 1000);
            }
            else
            {
                m.Text = string.Format(BranoVikLoc.StorageQtty, dispMaxSto);
            }
            Label n = new Label { TextColor = BranovikColor.GrayTxt, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            n.Text = "";
            // The start date is shown only for an upcoming offer; the current offer's card skips
            // it.
            if (!isCurrentOffer)
            {
                n.Text = string.Format(BranoVikLoc.StartDate, startDate) + "\n";
            }
            // Unlimited orders get no end date; only a current subscription shows the
            // active-subscription text, so an unlimited offer that is not a subscription can leave
            // this label empty.
            if (isUnlimited)
            {
                if (isCurrentOffer && isSubscription)
                {
                    n.Text += BranoVikLoc.SubscriptionActive;
                }
            }
            else
            {
                n.Text += string.Format(BranoVikLoc.EndDate, endDate);
            }

            Button b = new Button { Text = BranoVikLoc.CancelSubscription, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = BranovikColor.GrayHeader, FontSize = SizeHelper.FontEnormous };

            StackLayout s = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children =
                {
                    new StackLayout
                    {
                        BackgroundColor = BranovikColor.GrayHeader,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(SizeHelper.Margin, 0, 0, 0),
                        HeightRequest = SizeHelper.LineHeightMedium,
                        Children = { l }
                    },
                    new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Orientation = StackOrientation.Horizontal,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Padding = SizeHelper.Margin,
                        Children =
                        {
                            new StackLayout
                            {
                                Orientation = StackOrientation.Vertical,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Spacing = SizeHelper.MarginVerySmall,
                                Children =
                                {
                                    m,
                                    n,
                                    b
                                }
                            },
                        }
                    }
                }
            };

            // Cancel is wired only for unlimited subscriptions; every other card hides the button.
            if (isUnlimited && isSubscription)
            {
                b.Clicked += OnButtonCancelClicked;
            }
            else
            {
                b.IsVisible = false;
            }

            stkOrders.Children.Add(s);
            // The BoxView keeps one margin of space between cards.
            stkOrders.Children.Add(new BoxView { HeightRequest = SizeHelper.Margin });
        }

        /// <summary>
        /// Reads the cached user and, when an order id exists, fetches that order from the server.
        /// It adds one current-offer card, then fills stkBuy according to whether a subscription is
        /// live. Being async void, it catches its own errors, and the finally block releases the
        /// Lock taken at the start.
        /// </summary>
        private async void updateOrderStatus()
        {
            Lock();
            try
            {
                BranoVikUser me = BranoVikClientController.GetInstance().me;

                bool hasSubscription = false;
                if (me.orderId == null)
                {
                    // No order... this should not happend for paying people
                    Offer offer = me.offer;
                    // With no order, storage is the larger of the offer size and the user's
                    // standard maximum. A null unlimitedUntil becomes 0 through GetValueOrDefault,
                    // and isSubscription is false, so the cancel button stays hidden.
                    AddOrderBlock(true, offer.offerName(), Math.Max(offer.storage, me.standardMaxStorage), offer.duration == "UNLIMITED", false, TimestampUtils.fromTimestamp(me.unlimitedUntil.GetValueOrDefault()), TimestampUtils.fromTimestamp(0L));
                }
                else
                {
                    // We've got some orders (may be expired) order(s)
                    Order order = await BranoVikClientController.GetInstance().GetOrder((int)me.orderId);
                    // paidUntil is compared with the current time converted by the same
                    // TimestampUtils helper, so both values use the same timestamp scale.
                    long timestampNow = TimestampUtils.ToTimestamp(DateTime.Now);
                    if (order.paidUntil < timestampNow)
                    {
                        // Last order is expired
                        Offer offer = me.offer;
                        // An expired order is shown exactly like the no-order case, from the
                        // user's own offer rather than the order's.
                        AddOrderBlock(true, offer.offerName(), Math.Max(offer.storage, me.standardMaxStorage), offer.duration == "UNLIMITED", false, TimestampUtils.fromTimestamp(me.unlimitedUntil.GetValueOrDefault()), TimestampUtils.fromTimestamp(0L));
                    }
                    else
                    {
                        // Only the state string "SUBSCRIBED" counts as a live subscription; it
                        // decides the order card's flags and which buy content appears below.
                        hasSubscription = (order.state == "SUBSCRIBED");

                        // Display last order
                        Offer offer = BranoVikClientController.GetInstance().GetOffer(order.offerId);
                        // hasSubscription is passed as both isUnlimited and isSubscription. A
                        // subscribed order therefore shows the active text and a working cancel
                        // button, while any other paid order shows its paidUntil end date.
                        AddOrderBlock(true, offer.offerName(), Math.Max(offer.storage, me.standardMaxStorage), hasSubscription, hasSubscription, TimestampUtils.fromTimestamp(order.paidUntil), TimestampUtils.fromTimestamp(order.startDate));
                    }

                }

                Label l11 = new Label { HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontSize = SizeHelper.FontEnormous, TextColor = Color.White };
                // Message placed in stkBuy when a subscription is live, naming the user's current
                // offer.
                l11.Text = string.Format(BranoVikLoc.CancelBeforeBuying, me.offerName());
                Button b = new Button { Text = BranoVikLoc.RestorePurchase, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = Color.Black, TextColor = Color.White, FontSize = SizeHelper.FontBig };
                b.Clicked += OnButtonRestoreIAPClicked;
                // IsVisible is true only when running on iOS, where OnButtonRestoreIAPClicked
                // starts a store restore.
                b.IsVisible = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS;

                if (hasSubscription)
                {
                    stkBuy.Children.Add(l11);
                }
                else
                {
                    // Display buy
                    Button t2 = CreateAndroidBuyBlockContent();

                    FormattedString str = new FormattedString();

                    str.Spans.Add(new Span { Text = BranoVikLoc.AgreeToOurs });
                    str.Spans.Add(new Span { Text = BranoVikLoc.TermsAndConditions + " ", ForegroundColor = BranovikColor.BlueTxt });
                    str.Spans.Add(new Span { Text = BranoVikLoc.AndThe, ForegroundColor = BranovikColor.BlueTxt });
                    str.Spans.Add(new Span { Text = BranoVikLoc.PrivacyPolicy, ForegroundColor = BranovikColor.BlueTxt });
                    str.Spans.Add(new Span { Text = "." });

                    Label l = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = BranovikColor.GrayTxt, FormattedText = str };
                    // A single tap anywhere on the notice pushes LegalPage; the spans only change
                    // the colours, not where the tap registers.
                    l.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async (obj) =>
                        {
                            var page = new LegalPage(true);
                            await Navigation.PushAsync(page);
                        }),
                        NumberOfTapsRequired = 1
                    });


                    stkBuy.Children.Add(t2);
                    stkBuy.Children.Add(l);
                }
            }
            catch (BranoVikErrorNoNetwork)
            {
                // A network failure on GetOrder lands here, and the page keeps whatever was added
                // to stkOrders and stkBuy before the throw.
                BranoVikClientController.DisplayNoNetworkAlert(this, false);
            }
            catch (Exception exc)
            {
                BranoVikClientController.DisplayUnknownError(this, exc);
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Returns a button that opens the web offers page in the system's launcher. The current
        /// user's login is appended to the query string when the button is clicked, not when it is
        /// created.
        /// </summary>
        private Button CreateAndroidBuyBlockContent()
        {
            Button b = new Button { Text = BranoVikLoc.SeeAllOffers, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = BranovikColor.BlueSky, TextColor = Color.White, FontSize = SizeHelper.FontEnormous };
            b.Clicked += (object sender, EventArgs e) =>
            {
                // The launch is sent to the main thread, and the result of TryOpenAsync is not
                // checked.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Xamarin.Essentials.Launcher.TryOpenAsync(new Uri("https://shop.example/offers/?signup=login&login=" + BranoVikClientController.GetInstance().me.login));
                });
            };

            return b;
        }


        /// <summary>
        /// Builds the in-app purchase block: the shared monthlyLabel in a row, above a Buy button
        /// that hands off to OnButtonBuyOneMonthClicked.
        /// </summary>
        private StackLayout CreateIosBuyBlockContent()
        {
            var a = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = SizeHelper.MarginVerySmall,
                Children = { monthlyLabel }
            };
           
            Button b = new Button { Text = BranoVikLoc.Buy, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, BackgroundColor = BranovikColor.BlueSky, TextColor = Color.White, FontSize = SizeHelper.FontEnormous };
            b.Clicked += (object sender, EventArgs e) =>
            {
                OnButtonBuyOneMonthClicked(sender, e);
            };

            return new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = SizeHelper.MarginSmall,
                Padding = SizeHelper.Margin,
                Children =
                {
                    a,
                    b
                }
            };
        }

        /// <summary>
        /// Cancels the subscription after the user confirms. If the server accepts, it refreshes
        /// the user and rebuilds the page; if the server refuses, it sends the user to the website
        /// instead. Declining the confirm dialog does nothing, and Unlock runs in every case.
        /// </summary>
        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            Lock();
            try
            {
                bool confirm = await DisplayAlert(BranoVikLoc.CancelConfirm, BranoVikLoc.CancelConfirmTxt, BranoVikLoc.OK, BranoVikLoc.Cancel);
                if (confirm)
                {
                    bool success = await BranoVikClientController.GetInstance().DeleteOrder();
                    if (success)
                    {
                        await DisplayAlert(BranoVikLoc.SubscriptionCanceled, BranoVikLoc.SubscriptionCancelRequestDone, BranoVikLoc.OK);
                        // RefreshMe must finish before CreatePage, because CreatePage and
                        // updateOrderStatus read the user held by the controller.
                        await BranoVikClientController.GetInstance().RefreshMe();
                        CreatePage();
                    }
                    else
                    {
                        await DisplayAlert(BranoVikLoc.Error, BranoVikLoc.UseWebsiteToCancel, BranoVikLoc.OK);
                    }
                }

            }
            catch (BranoVikErrorNoNetwork)
            {
                BranoVikClientController.DisplayNoNetworkAlert(this, false);
            }
            catch (Exception exc)
            {
                BranoVikClientController.DisplayUnknownError(this, exc);
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Handles one purchase or restore result. It detaches itself first, so a later purchase
        /// event cannot trigger it again until a new click subscribes it.
        /// </summary>
        public void OnIAPComplete(object sender, EventArgs args)
        {
            iap.OnEventComplete -= OnIAPComplete;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    bool status = true;
                    string msg = "";

                    // Arguments that are not StatusEventParam, including null, count as success
                    // with an empty message.
                    if (args != null && args is StatusEventParam)
                    {
                        status = (args as StatusEventParam).Success;
                        msg = (args as StatusEventParam).Data;
                    }
                    if (status)
                    {
                        // On success the navigation stack is reset to the root, then the network
                        // page is pushed and the confirmation is shown on that new page.
                        await Navigation.PopToRootAsync();
                        var page = new MyNetworkPage();
                        await Navigation.PushAsync(page);
                        await page.DisplayAlert(BranoVikLoc.Subscribe, BranoVikLoc.PaymentDone, BranoVikLoc.OK);
                        // Auto upload, when enabled in the app options, starts right after payment
                        // from the configured upload date.
                        if (BranovikApp.options.autoUpload)
                        {
                            BranoVikUploader.GetInstance().Start(BranovikApp.options.uploadFromDate);
                        }
                    }
                    else
                    {
                        // A store result of InAppProductPurchaseUserCanceled is skipped quietly;
                        // any other failure shows the store message in brackets.
                        if (msg != "InAppProductPurchaseUserCanceled")
                        {
                            await DisplayAlert(BranoVikLoc.Error, BranoVikLoc.PaymentError + " (" + msg + ")", BranoVikLoc.OK);
                        }
                    }
                }
                catch (BranoVikErrorNoNetwork)
                {
                    BranoVikClientController.DisplayNoNetworkAlert(this, false);
                }
                catch (Exception exc)
                {
                    BranoVikClientController.DisplayUnknownError(this, exc);
                }
                finally
                {
                    // This Unlock matches the Lock taken in OnButtonBuyOneMonthClicked or
                    // OnButtonRestoreIAPClicked, so the page stays busy until the store reports
                    // back.
                    Unlock();
                }
            });
        }

        public void OnButtonBuyOneMonthClicked(object sender, EventArgs args)
        {
            Lock();
            // The handler is attached before BuyOneMonth is called, so a completion raised during
            // the call is still caught.
            iap.OnEventComplete += OnIAPComplete;
            iap.BuyOneMonth();
            // Asks the controller to refresh the user later, separate from the purchase result
            // handled by OnIAPComplete.
            BranoVikClientController.GetInstance().RefreshMeLater();
        }

        public void OnButtonRestoreIAPClicked(object sender, EventArgs args)
        {
            Lock();
            // Restore reuses the same completion path as a purchase, so a successful restore also
            // resets navigation and shows the payment-done alert.
            iap.OnEventComplete += OnIAPComplete;
            iap.Restore();
            BranoVikClientController.GetInstance().RefreshMeLater();
        }
    }
}
