/*
 * Spins a ring of dots by turning SpinnerRotate one tenth of a turn (36 degrees) on each tick of a
 * DispatcherTimer. The tick interval is worked out from RotationsPerMinute when the control is
 * built and again whenever that property changes. The timer runs only while the control is
 * visible, and stops when it is hidden or unloaded. On load, nine ellipses are placed on a circle
 * 36 degrees apart, so one position in ten is left empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace QuabeNix.Foundation.Windows
{
    public partial class BusyIcon
    {
        #region Public Properties

        /// <summary>
        /// Defaults to 30 through the property metadata, which gives one full turn every 2 seconds.
        /// </summary>
        public int RotationsPerMinute
        {
            get => (int)GetValue(RotationsPerMinuteProperty);
            set => SetValue(RotationsPerMinuteProperty, value);
        }

        #endregion Public Properties

        /// <summary>
        ///     Identifies the RotationsPerMinute Dependency Property
        /// </summary>
        public static readonly DependencyProperty RotationsPerMinuteProperty = DependencyProperty.Register("RotationsPerMinute",
            typeof(int), typeof(BusyIcon), new FrameworkPropertyMetadata(30));

        /// <summary>
        /// Runs on the UI thread, so the tick handler can change SpinnerRotate directly.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public BusyIcon()
        {
            InitializeComponent();
            _timer.Tick += _timer_MoveSpin;
            // Sets the interval from the default value, so it is ready before the first visibility
            // change starts the timer.
            SetSpeed();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Changing the speed while the timer runs takes effect on the next interval.
            if (e.Property == RotationsPerMinuteProperty)
            {
                SetSpeed();
            }
        }

        /// <summary>
        /// Ten ticks make one rotation, so a tick lasts 60000 / 10 / RotationsPerMinute ms; for
        /// example, 30 gives 200 ms. Integer division truncates the result, so 7 gives 857 ms.
        /// </summary>
        private void SetSpeed()
        {
            // ticks every 6000 interval / number of rotations per minute
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 6000 / RotationsPerMinute);
        }

        /// <summary>
        ///     Progress the .Angle rotation clockwise every .Interval ms
        /// </summary>
        private void _timer_MoveSpin(object sender, EventArgs e)
        {
            // modulo 360 degrees, .Angle < 360, with 36 degrees being one 1/10th
            // progress 1/10th of rotation
            SpinnerRotate.Angle = (SpinnerRotate.Angle + 360 / 10) % 360;
        }

        #region Canvas Formatting

        /// <summary>
        /// Dots C0 to C8 take sequence values 0 to 8.
        /// </summary>
        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            SetPosition(C0, 0);
            SetPosition(C1, 1);
            SetPosition(C2, 2);
            SetPosition(C3, 3);
            SetPosition(C4, 4);
            SetPosition(C5, 5);
            SetPosition(C6, 6);
            SetPosition(C7, 7);
            SetPosition(C8, 8);
        }

        /// <summary>
        /// The angle is 180 + 36 × sequence degrees, with 50 as both radius and offset: sequence 0
        /// gives sin(π) = 0 and cos(π) = −1, which places it at (50, 0), the top of the circle.
        /// </summary>
        private void SetPosition(DependencyObject ellipse, double sequence)
        {
            // point around unit circle, offset to place within canvas
            ellipse.SetValue(Canvas.LeftProperty, 50 + Math.Sin(Math.PI * (0.2 * sequence + 1)) * 50);
            ellipse.SetValue(Canvas.TopProperty, 50 + Math.Cos(Math.PI * (0.2 * sequence + 1)) * 50);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _timer.Stop();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Starting an already running timer, or stopping a stopped one, has no further effect
            // here.
            if (IsVisible)
            {
                _timer.Start();
            }
            else
            {
                _timer.Stop();
            }
        }

        #endregion Canvas Formatting
    }
}
