// Stands in for the Xamarin.Forms Android platform: renderers (a Forms element's native Android view) and their export.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using AView = Android.Views.View;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Xamarin.Forms' interface also declares ElementChanged and ElementPropertyChanged events,
    /// GetDesiredSize, Tracker, UpdateLayout and more; this one keeps three members.
    /// </summary>
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup, IVisualElementRenderer where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        AView IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TView)element);

        public void SetElement(TView element)
        {
            TView old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TView>(old, element));
        }

        /// <summary>
        /// Empty in this stub; in Xamarin.Forms the renderer's OnElementChanged also raises its
        /// ElementChanged event.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Control != null && e.PropertyName == VisualElement.IsEnabledProperty.PropertyName) Control.Enabled = Element.IsEnabled;
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (Element != null) control.Enabled = Element.IsEnabled;
            AddView(control);
        }
    }

    // Shows a Forms WebView in an Android WebView loading its URL source.
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new AWebView(Context));
            if (e.NewElement != null) Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName) Load();
        }

        /// <summary>
        /// Only URL sources load here; Xamarin.Forms also loads HtmlWebViewSource content and sets
        /// its own WebViewClient and WebChromeClient on the control.
        /// </summary>
        void Load()
        {
            if (Element.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url)) Control.LoadUrl(source.Url);
        }
    }
}
