using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;

namespace JalvaTra.UserControls
{
    /// <summary>
    /// Interaction logic for UpDownTextBox.xaml
    /// </summary>
    public partial class UpDownTextBox : UserControl
    {
        /// <summary>
        /// Dependency property of DataSource
        /// </summary>
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(UpDownTextBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Dependency property of InputType
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty =
            DependencyProperty.Register("InputType", typeof(InputType), typeof(UpDownTextBox),
                new PropertyMetadata(InputType.Numeric));

        /// <summary>
        /// Dependency property of Value
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(UpDownTextBox),
                new PropertyMetadata(null, OnValueChanged));

        /// <summary>
        /// Dependency property of Minimum
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(UpDownTextBox),
                new PropertyMetadata(0));

        /// <summary>
        /// Dependency property of Maximum
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(UpDownTextBox),
                new PropertyMetadata(0));

        /// <summary>
        /// Dependency property of IsReadOnly
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(UpDownTextBox),
                new PropertyMetadata(false));

        /// <summary>
        /// Dependency property of WatermarkContent
        /// </summary>
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register("WatermarkContent", typeof(string), typeof(UpDownTextBox),
                new PropertyMetadata(null));

        /// <summary>
        /// Dependency property of SmallChange
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(int), typeof(UpDownTextBox),
                new PropertyMetadata(0));

        /// <summary>
        /// Dependency property of HorizontalContentAlignment
        /// </summary>
        public static readonly DependencyProperty HorizontalContentAlignmentProperty =
            DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(UpDownTextBox),
                new PropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// Dependency property of ResetOnMaximum
        /// </summary>
        public static readonly DependencyProperty ResetOnMaximumProperty =
            DependencyProperty.Register("ResetOnMaximum", typeof(bool), typeof(UpDownTextBox),
                new PropertyMetadata(false));

        /// <summary>
        /// Constructor
        /// </summary>
        public UpDownTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overriding OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The buttons are RepeatButtons, so holding one down keeps raising Click and keeps
            // stepping.
            increaseButton.Click += IncreaseButton_Click;
            decreaseButton.Click += DecreaseButton_Click;
        }

        /// <summary>
        /// DataSource property
        /// </summary>
        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        /// <summary>
        /// InputType Property
        /// </summary>
        public InputType InputType
        {
            get => (InputType)GetValue(InputTypeProperty);
            set => SetValue(InputTypeProperty, value);
        }
        /// <summary>
        /// Value Property
        /// </summary>
        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }


        /// <summary>
        /// Minimum Property
        /// </summary>
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        /// <summary>
        /// Maximum Property
        /// </summary>
        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// IsReadOnly property
        /// </summary>
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// WatermarkContent Property
        /// </summary>
        public string WatermarkContent
        {
            get => (string)GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }

        /// <summary>
        /// SmallChange Property
        /// </summary>
        public int SmallChange
        {
            get => (int)GetValue(SmallChangeProperty);
            set => SetValue(SmallChangeProperty, value);
        }

        /// <summary>
        /// HorizontalContentAlignment Property
        /// </summary>
        public HorizontalAlignment HorizontalContentAlignment
        {
            get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
            set => SetValue(HorizontalContentAlignmentProperty, value);
        }

        /// <summary>
        /// ResetOnMaximum Property
        /// </summary>
        public bool ResetOnMaximum
        {
            get => (bool)GetValue(ResetOnMaximumProperty);
            set => SetValue(ResetOnMaximumProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var _this = (UpDownTextBox)d;
            if (_this.InputType == InputType.Numeric && e.NewValue != null && e.NewValue.ToString() != string.Empty)
            {
                // Typed and stepped values are both checked here; text that is not a number in
                // range counts as out of range. With ResetOnMaximum, Maximum itself wraps:
                // Minimum 0, Maximum 60 turns 60 into "00".
                if (!int.TryParse(e.NewValue.ToString(), out int val) || val > _this.Maximum || val < _this.Minimum ||
                    (_this.ResetOnMaximum && val == _this.Maximum))
                {
                    // D2 pads to at least two digits, so 5 becomes "05"; longer numbers such as
                    // 123 keep all their digits. Setting Value here runs this callback again, but
                    // the Minimum now lies in range, so it stops there.
                    _this.Value = _this.Minimum.ToString("D2");
                }
            }
        }
        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            if (InputType == InputType.Numeric)
            {
                // An empty Value, or one that is not a number, counts as 0 before stepping.
                var currentValue = int.TryParse(Value, out int parsed) ? parsed : 0;
                if (SmallChange > 1)
                {
                    Value = DecreaseCurrentValueBasedOnSmallChange(currentValue).ToString("D2");
                }
                else
                {
                    // Stepping below Minimum wraps to Maximum: Minimum 0, Maximum 23 turns 0 into
                    // "23". With ResetOnMaximum, Maximum itself resets, so it wraps to the one
                    // below: Minimum 0, Maximum 60 turns 0 into "59".
                    Value = (currentValue - 1 < Minimum ? (ResetOnMaximum ? Maximum - 1 : Maximum) : currentValue - 1).ToString("D2");
                }
                return;
            }
            if (DataSource != null)
            {
                // Items must be strings, since each one is cast to string.
                var items = DataSource.Cast<string>();
                // if data is not list then return
                if (items.Count() <= 1) return;
                // moves to the item after the current value,
                // falls back to the first item when there is none
                Value = items.SkipWhile(x => x != Value).Skip(1).DefaultIfEmpty(items.ElementAt(0)).FirstOrDefault();
            }
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            if (InputType == InputType.Numeric)
            {
                var currentValue = int.TryParse(Value, out int parsed) ? parsed : 0;
                if (SmallChange > 1)
                {
                    // Moves up to the next multiple of SmallChange above the current value: with
                    // SmallChange 15, 7 becomes 15 and 15 becomes 30. This branch does not wrap.
                    // OnValueChanged resets anything past Maximum to Minimum, so 45 steps to 60
                    // and, with Maximum 59, ends as "00".
                    Value = (SmallChange - currentValue % SmallChange + currentValue).ToString("D2");
                }
                else
                {
                    // Single steps wrap to Minimum once they pass Maximum: Minimum 0, Maximum 23
                    // turns 23 into "00".
                    Value = (currentValue + 1 > Maximum ? Minimum : currentValue + 1).ToString("D2");
                }
                return;
            }
            if (DataSource != null)
            {
                var items = DataSource.Cast<string>();
                // if data is not list then return
                if (items.Count() <= 1) return;
                // moves to the item before the current value,
                // falls back to the last item when there is none
                Value = items.TakeWhile(x => x != Value).DefaultIfEmpty(items.ElementAt(items.Count() - 1)).LastOrDefault();
            }
        }
        /// <summary>
        /// Only called when SmallChange is above 1, so the modulo never divides by zero. A positive
        /// value drops to the multiple below it: with SmallChange 15, 37 becomes 30 and 30 becomes
        /// 15. Zero or less wraps to Maximum minus SmallChange, e.g. 60 - 15 = 45.
        /// </summary>
        private int DecreaseCurrentValueBasedOnSmallChange(int currentValue)
        {
            if (currentValue > 0)
            {
                var mod = currentValue % SmallChange;
                currentValue -= mod == 0 ? SmallChange : mod;
            }
            else
            {
                currentValue = Maximum - SmallChange;
            }
            return currentValue;
        }

        /// <summary>
        /// Overriding OnPreviewKeyDown
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Arrow keys use the same stepping as the buttons. The key is not marked handled, so
            // it still reaches the inner text box. IsReadOnly is bound only to the text box, so
            // keys and buttons still change Value when it is set.
            switch (e.Key)
            {
                case Key.Up:
                    IncreaseButton_Click(this, e);
                    break;
                case Key.Down:
                    DecreaseButton_Click(this, e);
                    break;
            }
        }
    }
}
