/*
 * Adds two image-valued dependency properties to the WPF radio button so a style or template can
 * set and bind them; the look comes from the default style the static constructor points to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuaroTia.Views.CustomControls
{
    public class CutRadioButton : RadioButton
    {
        //Enter these on default styling
        public static readonly DependencyProperty CutOffImageSourceProperty;
        public static readonly DependencyProperty CutOnImageSourceProperty;

        public CutRadioButton()
        {
            
        }

        static CutRadioButton()
        {
            // Empty PropertyMetadata leaves both images null until a style or caller sets them.
            CutOffImageSourceProperty = DependencyProperty.Register(nameof(CutOffImageSource), typeof(ImageSource), typeof(CutRadioButton), new PropertyMetadata());
            CutOnImageSourceProperty = DependencyProperty.Register(nameof(CutOnImageSource), typeof(ImageSource), typeof(CutRadioButton), new PropertyMetadata());
            // WPF then looks up the default style by this type, not RadioButton's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CutRadioButton), new FrameworkPropertyMetadata(typeof(CutRadioButton)));
        }

        /// <summary>
        /// Bindings and styles call GetValue and SetValue directly, so code added to these wrappers
        /// won't run for them.
        /// </summary>
        public ImageSource CutOffImageSource
        {
            get
            {
                return (ImageSource)GetValue(CutOffImageSourceProperty);
            }

            set
            {
                SetValue(CutOffImageSourceProperty, value);
            }
        }

        public ImageSource CutOnImageSource
        {
            get
            {
                return (ImageSource)GetValue(CutOnImageSourceProperty);
            }

            set
            {
                SetValue(CutOnImageSourceProperty, value);
            }
        }
    }
}
