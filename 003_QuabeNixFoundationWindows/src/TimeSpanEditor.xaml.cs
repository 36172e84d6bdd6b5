/*
 * Edits a nullable TimeSpan as a whole count of one unit plus a past/future choice, bound two-way
 * through Value. When a control changes, SetValue rebuilds Value. When Value changes,
 * OnPropertyChanged calls ShowValue, which picks the finest non-zero unit and refills the
 * controls. IsLocked breaks that loop, so that filling the controls does not write a half-updated
 * Value back.
 */
using System;
using System.Linq;
using C1.WPF;
using JetBrains.Annotations;
using System.Windows;
using System.Windows.Controls;

namespace QuabeNix.Foundation.Windows
{
    /// <summary>
    /// Interaction logic for TimeSpanEditor.xaml
    /// </summary>
    public partial class TimeSpanEditor
    {
        public TimeSpanEditor()
        {
            InitializeComponent();

            // Units must be in UnitBox before ShowValue selects one.
            RefreshUnits();
            // Index 0 holds true, which IsPast reads as a time in the past.
            IsPastBox.ItemsSource = new[] { true, false };
            ShowValue();
        }

        [PublicAPI]
        public bool AllowPast
        {
            get { return (bool)GetValue(AllowPastProperty); }
            set { SetValue(AllowPastProperty, value); }
        }

        public bool AllowSeconds
        {
            get { return (bool)GetValue(AllowSecondsProperty); }
            set { SetValue(AllowSecondsProperty, value); }
        }

        public static readonly DependencyProperty AllowPastProperty = DependencyProperty.Register("AllowPast", typeof(bool), typeof(TimeSpanEditor), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty AllowSecondsProperty = DependencyProperty.Register("AllowSeconds", typeof(bool), typeof(TimeSpanEditor), new FrameworkPropertyMetadata(true));
        protected bool IsLocked { get; set; }
        private bool IsPast { get { return IsPastBox.SelectedIndex == 0; } }

        private Unit SelectedUnit
        {
            get
            {
                if (UnitBox.SelectedItem != null)
                    return (Unit)UnitBox.SelectedItem;
                // With nothing selected, days are used, the same as GetUnit's default for a null
                // Value.
                return Unit.Days;
            }
        }

        [PublicAPI]
        public TimeSpan? Value
        {
            get { return (TimeSpan?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TimeSpan?), typeof(TimeSpanEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private int GetCount(Unit unit)
        {
            var value = Value;
            if (value == null)
                return 0;
            // The unit is chosen again from Value itself, and the count is the whole span in that
            // unit; for example, 1 day 2 hours gives Hours and a TotalHours of 26.
            switch (GetUnit())
            {
                case Unit.Seconds:
                    return value.Value.TotalSeconds.MakeInt();
                case Unit.Minutes:
                    return value.Value.TotalMinutes.MakeInt();
                case Unit.Hours:
                    return value.Value.TotalHours.MakeInt();
                default:
                    return value.Value.TotalDays.MakeInt();
            }
        }

        private Unit GetUnit()
        {
            var value = Value;
            if (value == null) 
                return Unit.Days;
            // The finest non-zero component wins, but seconds are skipped when not allowed, so 90
            // seconds falls to Minutes with a fractional total of 1.5 passed to MakeInt.
            if (value.Value.Seconds != 0 && AllowSeconds)
                return Unit.Seconds;
            if (value.Value.Minutes != 0)
                return Unit.Minutes;
            if (value.Value.Hours != 0)
                return Unit.Hours;
            return Unit.Days;
        }

        private void IsPastBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetValue();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == ValueProperty)
            {
                ShowValue();
            }
            else if (e.Property == AllowPastProperty)
            {
                IsPastBox.Show(e.NewValue.MakeBool());
            }
            else if (e.Property == AllowSecondsProperty)
            {
                RefreshUnits();
            }
        }

        private void RefreshUnits()
        {
            // Sorting by lower-cased display text gives days, hours, minutes, seconds whatever the
            // text's case.
            var units = Enum.GetValues(typeof(Unit)).Cast<Unit>().OrderBy(item => item.GetDisplay().ToLower()).ToArray();
            if (!AllowSeconds)
            {
                units = units.Where(item => item != Unit.Seconds).ToArray();
            }

            UnitBox.ItemsSource = units;
        }

        private void SetValue()
        {
            if (!IsLocked)
            {
                var count = CountBox.Value.MakeInt();
                // The sign flips only when past values are allowed and the selector says past;
                // with AllowPast off, the modifier stays 1.
                var modifier = AllowPast && IsPast ? -1 : 1;
                // Assigning Value re-enters ShowValue, which may switch units: 48 hours makes a
                // whole 2 days and then shows as Days with a count of 2.
                switch (SelectedUnit)
                {
                    case Unit.Seconds:
                        Value = TimeSpan.FromSeconds(count * modifier);
                        break;
                    case Unit.Minutes:
                        Value = TimeSpan.FromMinutes(count * modifier);
                        break;
                    case Unit.Hours:
                        Value = TimeSpan.FromHours(count * modifier);
                        break;
                    default:
                        Value = TimeSpan.FromDays(count * modifier);
                        break;
                }
            }
        }

        private void ShowValue()
        {
            var unit = GetUnit();
            // Setting the three controls fires their change handlers; the lock keeps SetValue from
            // rebuilding Value partway through the update.
            IsLocked = true;
            try
            {
                UnitBox.SelectedItem = unit;
                // IsPastBox shows the sign, so the count box holds only the magnitude.
                CountBox.Value = Math.Abs(GetCount(unit));
                // Null, zero and negative spans all select true, which means past.
                IsPastBox.SelectedItem = Value == null || !(Value.Value.TotalSeconds > 0);
            }
            finally
            {
                IsLocked = false;
            }
        }

        private void UnitBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetValue();
        }

        private void CountBox_ValueChanged(object sender, PropertyChangedEventArgs<double> e)
        {
            SetValue();
        }

        private enum Unit
        {
            [EnumDisplay("Seconds")]
            Seconds,
            [EnumDisplay("minutes")]
            Minutes,
            [EnumDisplay("Hours")]
            Hours,
            [EnumDisplay("Days")]
            Days
        }
    }
}
