using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalroDex
{
	public class BackgroundImage: RelativeLayout
	{
		/// <summary>
		/// Static cache keyed by file name. Layouts built with the same name reuse one Image
		/// instance while it has no parent layout yet, since a view can sit in one layout only.
		/// </summary>
		static Dictionary<string, Image> savedImages = new Dictionary<string, Image>();

		public BackgroundImage(string img, View v,
                               int imageWidth = 0, 
                               Aspect aspect = Aspect.AspectFit,
                               bool skipCache = false)
		{
			BackgroundColor = BranovikColor.BlueSky;

			Image bgImage;
			// On a cache hit the aspect argument is not applied. With skipCache set, or when the
			// cached image is already in a layout, the new image replaces the cached one.
			if (skipCache == false && savedImages.ContainsKey(img) && savedImages [img].Parent == null) {
				bgImage = savedImages [img];
			} else {
				bgImage = new Image
				{
					Source = ImageSource.FromFile(img),
					Aspect = aspect
				};
				savedImages [img] = bgImage;
			}
			// With imageWidth 0 the image stretches over the whole layout. Otherwise it is an
			// imageWidth square, centered horizontally.
			if (imageWidth == 0) {
				Children.Add (bgImage, 
				              Constraint.Constant (0),
				              Constraint.Constant (0),
				              Constraint.RelativeToParent ((parent) => {
					return parent.Width;
				}),
				              Constraint.RelativeToParent ((parent) => {
					return parent.Height;
				})
				);
			} else {
				Children.Add(bgImage, 
				             Constraint.RelativeToParent((parent)=>{
					        // e.g. imageWidth 600 in a parent 400 wide gives x = -100, cropping
					        // 100 on each side.
					        return -(imageWidth-parent.Width)/2;
                        }),
				             Constraint.Constant(0),
				             Constraint.Constant(imageWidth),
				             Constraint.Constant(imageWidth)
					);
			}
				
			// Added after the image so that v is drawn on top of it.
			Children.Add(v, 
			             Constraint.Constant(0),
						 Constraint.Constant(0),
			             Constraint.RelativeToParent((parent)=>{
				return parent.Width;
			}),

			             Constraint.RelativeToParent((parent)=>{
				return parent.Height;
			})

			);

		}
	}

}
