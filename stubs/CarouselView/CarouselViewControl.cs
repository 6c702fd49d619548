// Stand-in for the CarouselView.FormsPlugin package (no registry here serves it): shows the item of
// ItemsSource at Position through ItemTemplate. Swiping and the indicator dots are the phone's part.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum IndicatorsShape { Circle, Square }

    public enum CarouselViewOrientation { Horizontal, Vertical }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: Show);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, propertyChanged: Show);

        DataTemplate itemTemplate;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set { itemTemplate = value; Show(this, null, null); }
        }

        /// <summary>
        /// These settings are stored, but nothing in this stub reads them, so orientation, spacing,
        /// animation and indicator looks change nothing, unlike the plugin, which lays out and
        /// draws by them.
        /// </summary>
        public bool ShowIndicators { get; set; }
        public IndicatorsShape IndicatorsShape { get; set; }
        public Color IndicatorsTintColor { get; set; }
        public Color CurrentPageIndicatorTintColor { get; set; }
        public CarouselViewOrientation Orientation { get; set; }
        public int InterPageSpacing { get; set; }
        public bool AnimateTransition { get; set; }

        static void Show(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            var item = carousel.ItemsSource?.Cast<object>().ElementAtOrDefault(carousel.Position);
            if (item == null || carousel.itemTemplate == null)
            {
                carousel.Content = null;
                return;
            }
            var view = (View)carousel.itemTemplate.CreateContent();
            view.BindingContext = item;
            carousel.Content = view;
        }
    }
}
