// Stand-in for the Xam.Plugins.Forms.ImageCircle package (no registry here serves it): an Image with a
// border. Clipping it to a circle is the phone's part.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public Color BorderColor { get; set; }
        public float BorderThickness { get; set; }
    }
}
