/*
 * Draws a circular toggle with SkiaSharp. Two fixed-size canvases are built once, and the one set
 * as Content is the checked state. Each canvas repaints its own circle on PaintSurface, centred on
 * the surface's pixel size.
 */
using Xamarin.Forms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
namespace ZalroDex {
    public class Checkbox:ContentView {

        private SKCanvasView checkedIcon;
        private SKCanvasView unCheckedIcon;
        /// <summary>
        /// No separate flag is kept. The state is read back by comparing Content with the checked
        /// canvas, so setting Content any other way makes it read as unchecked.
        /// </summary>
        public bool IsChecked {
            get { return Content == checkedIcon; }
            set {
                if (value) 
                    Content = checkedIcon;
                else
                    Content = unCheckedIcon;
            }
        }

        public Checkbox() {
            checkedIcon = new SKCanvasView() {
                HeightRequest= SizeHelper.LineHeightMedium, 
                WidthRequest=SizeHelper.LineHeightMedium,
                VerticalOptions=LayoutOptions.Start,
                HorizontalOptions=LayoutOptions.Start
            };
            checkedIcon.PaintSurface += OncheckedIconPaintSurface;
            unCheckedIcon = new SKCanvasView() {
                HeightRequest = SizeHelper.LineHeightMedium,
                WidthRequest = SizeHelper.LineHeightMedium,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                
            };
            unCheckedIcon.PaintSurface += OnUnCheckedIconPaintSurface;
            // Starts unchecked, which is what IsChecked reports right after construction.
            Content = unCheckedIcon;
        }

        void OncheckedIconPaintSurface (object sender, SKPaintSurfaceEventArgs args) {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            canvas.Clear();
            var color = BranovikColor.BlueSky.ToSKColor();
            SKPaint paint=new SKPaint() { Style = SKPaintStyle.StrokeAndFill, Color =color, StrokeWidth =3 };
            // The centre comes from info, the surface's pixel size, with integer division. The
            // radius is a SizeHelper font size, so the circle does not scale with the canvas.
            canvas.DrawCircle(info.Width / 2, info.Height / 2, SizeHelper.FontEnormous, paint);
            // A second pass reuses the same paint, fill only, for a smaller inner disc of the same
            // colour.
            paint.Style = SKPaintStyle.Fill;
            paint.Color = color;
            canvas.DrawCircle(info.Width / 2,info.Height / 2,SizeHelper.FontBig-2, paint);
        }

        void OnUnCheckedIconPaintSurface (object sender, SKPaintSurfaceEventArgs args) {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            canvas.Clear();
            // The unchecked state is a single gray circle with the same outer radius as the
            // checked one.
            SKPaint paint = new SKPaint() { Style = SKPaintStyle.StrokeAndFill, Color = BranovikColor.GrayTxtLight.ToSKColor(), StrokeWidth = 3 };
            canvas.DrawCircle(info.Width / 2, info.Height / 2, SizeHelper.FontEnormous, paint);
        }
    }
}
