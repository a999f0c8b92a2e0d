/*
 * A two-thumb slider that picks a LowerValue and an UpperValue between Minimum and Maximum. The
 * control is its own DataContext, so its XAML binds straight to these properties. Coercion
 * callbacks keep LowerValue at or below UpperValue. Both values are rounded to three decimals, and
 * a button resets them to the full range.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ALDAVEL.custom_Controls
{
    /// <summary>
    /// Interaction logic for RangeSlider.xaml
    /// </summary>
    public partial class RangeSlider : UserControl, INotifyPropertyChanged
    {

        //These Events and functions are necessary because the dependency Parameters do not trigger automatically if changed
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        void OnPropertyChanged(string propertyName)
        {
            // No null check is needed because the event starts with an empty handler.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public RangeSlider()
        {
            InitializeComponent();
            // Lets bindings in RangeSlider.xaml resolve against this control's own properties.
            this.DataContext = this;
        }

        public double Tickplacement
        {
            get
            {
                // A tenth of the span, for example 0..1 gives 0.1. Its change notice is raised
                // from the Maximum setter.
                return (this.Maximum - this.Minimum)/10;
            }
        }


        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(0.0));

        public double Minimum
        {
            get
            {
                return (double)GetValue(MinimumProperty);
            }
            set
            {
                SetValue(MinimumProperty, value);
                OnPropertyChanged("Minimum");
            }
        }

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
            "LowerValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(0.0,null,LowerValueCoerceValueCallback));

        public double LowerValue
        {
            get
            {
                // Rounded on read as well, because a binding writes through SetValue and bypasses
                // the setter. For example, 0.12345 is read as 0.123.
                return Math.Round((double)GetValue(LowerValueProperty),3);
            }
            set
            {
                SetValue(LowerValueProperty, Math.Round(value, 3));
                OnPropertyChanged("LowerValue");
            }
        }

        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register(
            "UpperValue", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(1.0,null,UpperValueCoerceValueCallback));

        public double UpperValue
        {
            get
            {
                double a = Math.Round((double)GetValue(UpperValueProperty),3);
                return a;
            }
            set
            {
                SetValue(UpperValueProperty, Math.Round(value, 3));
                OnPropertyChanged("UpperValue");
            }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(RangeSlider), new UIPropertyMetadata(1.0));

        public double Maximum
        {
            get
            {
                return (double)GetValue(MaximumProperty);
            }
            set
            {
                SetValue(MaximumProperty, value);
                OnPropertyChanged("Maximum");
                OnPropertyChanged("Tickplacement");
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Lower is set first and coerced against the current Upper, then Upper is set. For
            // example, 0.4/0.6 in a 0..1 range becomes 0 and then 1.
            this.LowerValue = this.Minimum;
            this.UpperValue = this.Maximum;
        }

        /// <summary>
        /// Clamps LowerValue down to the current UpperValue, for example 0.8 with Upper 0.6 gives
        /// 0.6. It does not clamp against Minimum.
        /// </summary>
        private static object LowerValueCoerceValueCallback(DependencyObject target, object valueObject)
        {
            RangeSlider slider = (RangeSlider)target;
            double val = (double)valueObject;
            return Math.Min(val, slider.UpperValue);
        }

        /// <summary>
        /// Clamps UpperValue up to the current LowerValue, so the thumbs can meet but never cross.
        /// </summary>
        private static object UpperValueCoerceValueCallback(DependencyObject target, object valueObject)
        {
            RangeSlider slider = (RangeSlider)target;
            double val = (double)valueObject;
            return Math.Max(val, slider.LowerValue);
        }
    }
}
