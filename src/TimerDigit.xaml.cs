/*
 * A single-digit control with plus and minus buttons. Digit is clamped to 0–9 and Max caps it,
 * while Increase and Decrease wrap around within 0 to Max. Keyboard input keeps one character
 * selected so each keystroke replaces the digit. KeyUp reads the text back and raises DigitChanged
 * for every key but DigitInputed only for digit keys. The buttons only raise events, and the owner
 * decides what changes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for TimerDigit.xaml
    /// </summary>
    public partial class TimerDigit : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event EventHandler DigitChanged = null;
        public event EventHandler DigitInputed = null;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = null;
        public event EventHandler PlusClicked = null;
        public event EventHandler MinusClicked = null;

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        private int _digit = 0;

        public int Digit
        {
            get { return _digit; }
            set
            {
                // Clamps rather than wraps: 12 becomes 9 and -1 becomes 0, before Max is
                // considered.
                _digit = value;

                if (_digit < 0)
                    _digit = 0;
                if (_digit > 9)
                    _digit = 9;
                NotifyPropertyChanged("Digit");
            }
        }

        private int _max = 9;

        public int Max
        {
            get { return _max; }
            set
            {
                // Max is capped at 9, and lowering it below the digit pulls the digit down, so
                // Digit 8 with Max 5 becomes 5.
                _max = value;
                if (_max > 9)
                    _max = 9;
                if (this.Digit > _max)
                    this.Digit = _max;

                NotifyPropertyChanged("Max");
            }
        }

        public TimerDigit()
        {
            InitializeComponent();
        }

        public void Increase(int amount)
        {
            // Wraps past Max: Digit 4, Max 5 and amount 3 give 7, then 7 % 6 = 1.
            int newNumber = Digit + amount;
            if (newNumber > Max)
                Digit = newNumber % (Max + 1);
            else
                Digit = newNumber;
        }

        public void Decrease(int amount)
        {
            // Wraps below zero: Digit 1, Max 5 and amount 3 give -2, then 6 - 2 = 4. A step larger
            // than Max + 1 leaves a negative result, which the Digit setter clamps to 0.
            int newNumber = Digit - amount;
            if (newNumber < 0)
                Digit = Max + 1 + newNumber;
            else
                Digit = newNumber;
        }

        private void digit_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only digit text gets through.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void digit_KeyDown(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;
            // Reselects the single character so the next key overwrites it instead of adding a
            // second one.
            if (tb.SelectedText == "" || tb.SelectionStart == 1)
            {
                tb.SelectionStart = 0;
                tb.SelectionLength = 1;
            }
        }

        private void digit_KeyUp(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;

            try {
                // Writes the field directly, skipping the setter's clamping and its
                // PropertyChanged notification; unparsable text keeps the old digit.
                _digit = int.Parse(tb.Text);
            }
            catch(Exception)
            {
                //invalid
            }

            bool isDigit = (e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4
                     || e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 || e.Key == Key.D9
                     || e.Key == Key.NumPad0 || e.Key == Key.NumPad1 || e.Key == Key.NumPad2 || e.Key == Key.NumPad3
                     || e.Key == Key.NumPad4 || e.Key == Key.NumPad5 || e.Key == Key.NumPad6 || e.Key == Key.NumPad7
                     || e.Key == Key.NumPad8 || e.Key == Key.NumPad9);
            if (DigitChanged != null)
                DigitChanged(this, e);

            if (isDigit) {
                if (DigitInputed != null)
                    DigitInputed(this, new EventArgs());
            }
        }

        private void btn_plus_Click(object sender, RoutedEventArgs e)
        {
            PlusClicked.Invoke(this, new EventArgs());
        }

        private void btn_minus_Click(object sender, RoutedEventArgs e)
        {
            MinusClicked.Invoke(this, new EventArgs());
        }

        public void SelectAll()
        {
            // Focuses the text box and selects its contents so typing replaces the digit.
            digit.Focus();
            digit.SelectAll();
        }
    }
}
