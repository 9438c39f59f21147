/*
 * Builds a menu row that shows an icon image beside a text label in a horizontal layout. The row's
 * parts bind by path to Title, IconSource, TextColor and BackgroundColor on whatever object is the
 * cell's binding context, so an item with those properties, such as MenuItem, drives what the row
 * shows. The cell's own bindable properties of the same names are separate stores that these path
 * bindings do not read.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace ZalroDex
{
    public class MenuCell : ViewCell
    {
        /// <summary>
        /// Icon image, whose Source is bound to the context's IconSource path in the constructor.
        /// </summary>
        CachedImage img;
        Label txt;
        StackLayout layout;

        /// <summary>
        /// These use the expression-based generic Create overload with TwoWay as the default mode,
        /// and Title and IconSource default to null.
        /// </summary>
        public static BindableProperty TitleProperty =
       BindableProperty.Create<MenuCell, string>(p => p.Title, default(string), BindingMode.TwoWay);

        public static BindableProperty IconSourceProperty =
      BindableProperty.Create<MenuCell, string>(p => p.IconSource, default(string), BindingMode.TwoWay);

        /// <summary>
        /// Defaults to white, so a cell with no TextColor set returns white from the getter.
        /// </summary>
        public static BindableProperty TextColorProperty =
          BindableProperty.Create<MenuCell, Color>(p => p.TextColor, Color.White, BindingMode.TwoWay);

        /// <summary>
        /// The default here is White, but the wrapper property below always reports Transparent.
        /// </summary>
        public static BindableProperty BackgroundColorProperty =
          BindableProperty.Create<MenuCell, Color>(p => p.BackgroundColor, Color.White, BindingMode.TwoWay);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string IconSource
        {
            get { return (string)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        /// <summary>
        /// The getter ignores the stored value and the setter stores Transparent whatever is
        /// passed. Reads and writes through this property are therefore always Transparent, and
        /// only a direct SetValue on BackgroundColorProperty can store another colour.
        /// </summary>
        public Color BackgroundColor
        {
            get { return Color.Transparent; }
            set { base.SetValue(BackgroundColorProperty, Color.Transparent); }
        }

        public MenuCell()
        {
            // Scale 0.7 draws the image at 70% of its laid-out size around its centre, without
            // changing the space the layout gives it.
            img = new CachedImage
            {
                Scale = 0.7,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            txt = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // Both lines leave Transparent in BackgroundColorProperty, because the wrapper setter
            // writes Transparent too.
            BackgroundColor = Color.Transparent;
            base.SetValue(BackgroundColorProperty, Color.Transparent);

            this.layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                Children = { img, txt }
            };

            // A binding with no source resolves against the BindingContext, which the layout and
            // its children inherit from the cell. These bindings therefore read the bound item's
            // properties, not the cell's own bindable properties.
            base.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            this.layout.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            txt.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
            txt.SetBinding(Label.TextProperty, new Binding("Title"));
            img.SetBinding(CachedImage.SourceProperty, new Binding("IconSource"));

            // Nothing in the row is shown until the layout is assigned as the cell's View.
            base.View = layout;
        }

    }
}
