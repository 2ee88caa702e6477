/*
 * A user control that reads and writes a duration through three text boxes named hours, minutes
 * and seconds, where only digits can be typed and the total is held to at most 24 hours. Seconds()
 * sums the boxes into a count of seconds and SetTime splits a count back into two-digit fields.
 * When a box loses focus, its value is clamped and the total is then checked against a full day
 * using both methods. Key and text handlers move focus to the next box once two digits are in
 * place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductivityTimer.CustomControls
{
    /// <summary>
    /// Interaction logic for InputTime.xaml
    /// </summary>
    public partial class InputTime : UserControl
    {
        public InputTime()
        {
            InitializeComponent();      
        }
        public int Seconds()
        {
            int h = 0;
            int m = 0;
            int s = 0;
            // A box that fails to parse, such as an empty one, counts as zero instead of throwing.
            try { h = int.Parse(hours.Text); } catch (Exception) { };
            try { m = int.Parse(minutes.Text); } catch (Exception) { };
            try { s = int.Parse(seconds.Text); } catch (Exception) { };
            int time = h * 3600 + m * 60 + s;
            return time;
        }
        public void SetTime(int time)
        {
            // Example: 3725 gives h=1, r=125, m=2 and s=5; the remainder of 60 taken from the
            // whole time matches r % 60 because 3600 is a multiple of 60.
            int h = time / 3600;
            int r = time - (h * 3600);
            int m = r / 60;
            int s = time % 60;

            hours.Text = h.ToString("D2");
            minutes.Text = m.ToString("D2");
            seconds.Text = s.ToString("D2");
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // Marking the event handled drops any typed text with a non-digit, so only digits
            // reach the box.
            e.Handled = regex.IsMatch(e.Text);
        }
        private void NumberValidationTextBoxH(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Hours may reach 24 but minutes and seconds only 59, so "75" typed in minutes becomes
            // "59".
            int max = 59;
            if (tb == hours)
                max = 24;
            try
            {
                int v = int.Parse(tb.Text);
                if(v > max)
                    tb.Text = max.ToString("D2");
                else
                    tb.Text = v.ToString("D2");

            }
            catch (Exception)
            {
                tb.Text = "00";
            }
            // Each field can be in range while the total is not, as with 24:30:00, which is reset
            // to 24:00:00.
            if (Seconds() > 24 * 3600)
                SetTime(24 * 3600);
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Queued on the dispatcher so the selection runs after the current focus event has
            // finished.
            tb.Dispatcher.BeginInvoke(new Action(() => tb.SelectAll()));
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // In a full box with nothing selected, selecting one character lets the next key
            // replace it instead of being blocked by MaxLength.
            if (tb.Text.Length == tb.MaxLength && tb.SelectedText == "")
            {
                tb.SelectionLength = 1;
            }
        }

        private void tb_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // A caret at position 2 means both digits are typed; seconds has no box after it, so
            // it does not move on here.
            if (tb.SelectionStart == 2)
            {
                if (tb == minutes)
                    seconds.Focus();
                if (tb == hours)
                    minutes.Focus();
            }
        }

        private void seconds_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            if (tb.SelectionStart == 2)
            {
                var request = new TraversalRequest(FocusNavigationDirection.Next);
                // Wrapping lets focus go back to the first focusable element when the seconds box
                // is the last one.
                request.Wrapped = true;
                tb.MoveFocus(request);
            }
        }
    }
}
