/*
 * A task row control that exposes an index, a name, an enabled state and a duration in seconds
 * through properties that raise PropertyChanged for bindings. The duration is shown and edited as
 * "MM:SS" text. Key handlers filter input, two typed characters auto-complete to "MM:00", and
 * losing focus normalises the text and caps it at 100 minutes for pro users or 25 otherwise,
 * raising TimeOverflow. Toggling the enabled state dims the row, and doing so through the button
 * raises EnableChanged.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for TaskPomodoro.xaml
    /// </summary>
    public partial class TaskPomodoro : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private string _taskIndex = "";
        public bool _taskEnabled;
        private string _taskName = "Sample task";
        /// <summary>
        /// Duration in seconds; the default 25 * 60 is 1500, shown as "25:00".
        /// </summary>
        private int time = 25 * 60;

        public event EventHandler EnableChanged = null;
        public event EventHandler TimeOverflow = null;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = null;

        public TaskPomodoro()
        {
            InitializeComponent();
        }

        public bool TaskEnabled
        {
            get { return _taskEnabled; }
            set
            {
                _taskEnabled = value;
                // Disabled rows are drawn at half opacity, and SquareVisible is re-notified
                // because it derives from this flag.
                Opacity = _taskEnabled ? 1f : 0.5f;
                NotifyPropertyChanged("SquareVisible");
                NotifyPropertyChanged("Opacity");
            }
        }

        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public string TaskIndex
        {
            get { return _taskIndex; }
            set
            {
                _taskIndex = value;
                NotifyPropertyChanged("TaskIndex");
            }
        }

        public string TaskName
        {
            get { return _taskName; }
            set
            {
                _taskName = value;
                NotifyPropertyChanged("TaskName");
            }
        }

        public int Time
        {
            get { return time; }
            set
            {
                time = value;
                // Raises TaskTime, not Time, so bindings to the formatted text refresh.
                NotifyPropertyChanged("TaskTime");
            }
        }

        public string FromTime(int time)
        {
            // Whole minutes and leftover seconds, each padded to two digits: 1500 gives "25:00"
            // and 6000 gives "100:00".
            return (time / 60).ToString("D2") + ":" + (time % 60).ToString("D2");
        }

        public string TaskTime
        {
            get
            {
                return FromTime(time);
            }
            set
            {
                // Text not shaped like "MM:SS" sets 60 seconds, so "5:30" gives 60 while "05:30"
                // gives 330. A non-numeric part leaves the previous time unchanged.
                if (value.Length != 5)
                    time = 60;
                else if (value.Substring(2, 1) != ":")
                    time = 60;
                else
                {
                    try {
                        int min = int.Parse(value.Substring(0, 2));
                        int sec = int.Parse(value.Substring(3, 2));

                        time = min * 60 + sec;
                    }
                    catch(Exception)
                    {
                        //invalid
                    }
                }
                NotifyPropertyChanged("TaskTime");
            }
        }

        public Visibility SquareVisible
        {
            get
            {
                if (TaskEnabled)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            // The setter ignores the value and only re-applies the current enabled state, which
            // raises the notifications again.
            set
            {
                TaskEnabled = _taskEnabled;
            }
        }

        private void CBMouseDown(object sender, MouseButtonEventArgs e)
        {
            TaskEnabled = !TaskEnabled;
            NotifyPropertyChanged("SquareVisible");
        }

        private void CBTouchDown(object sender, TouchEventArgs e)
        {
            TaskEnabled = !TaskEnabled;
            NotifyPropertyChanged("SquareVisible");
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Non-digits are blocked, except a lone colon, so the separator can still be typed.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);

            if (e.Handled && e.Text == ":")
                e.Handled = false;
        }

        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;

            // Normalises the text: a wrong length resets it to "25:00", and a wrong third
            // character is replaced by a colon, so "12345" becomes "12:45".
            if (tb.Text.Length != 5)
                tb.Text = "25:00";
            else if (tb.Text.Substring(2, 1) != ":")
                tb.Text = tb.Text.Substring(0, 2) + ":" + tb.Text.Substring(3);

            int minutes = 25;
            int seconds = 0;

            // If parsing fails, whatever was parsed before the failure stays, and the rest keeps
            // its default of 25 minutes or 0 seconds.
            try
            {
                minutes = int.Parse(tb.Text.Substring(0, 2));
                seconds = int.Parse(tb.Text.Substring(3));
            }
            catch(Exception)
            {

            }

            // Seconds may exceed 59: "10:99" gives 699 and is rewritten as "11:39". Without pro,
            // "30:00" is capped to 1500, shown as "25:00", and TimeOverflow is raised.
            int task_time = minutes * 60 + seconds;
            int time_limit = AppContext.IsPro ? (100 * 60) : (25 * 60);
            if (task_time > time_limit)
            {
                task_time = time_limit;
                if (TimeOverflow != null)
                    TimeOverflow(this, new EventArgs());
            }
            
            tb.Text = (task_time / 60).ToString("D2") + ":" + (task_time % 60).ToString("D2");
        }

        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            var tb = (TextBox)sender;

            // Deferred through the dispatcher so the selection is applied after focus handling
            // finishes and is not cleared by it.
            tb.Dispatcher.BeginInvoke(new Action(() => {
                tb.SelectAll();
            })); 
        }

        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            var tb = (TextBox)sender;

            // Moves the caret past the colon. In a full box with no selection, one character is
            // selected so typing overwrites it.
            if (tb.SelectionStart == 2)
                tb.SelectionStart = 3;

            if (tb.Text.Length == tb.MaxLength && tb.SelectedText == "")
                tb.SelectionLength = 1;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            TaskEnabled = !TaskEnabled;
            NotifyPropertyChanged("SquareVisible");

            if(EnableChanged != null)
                EnableChanged(this, new EventArgs());
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            
            // Whenever the text becomes two characters long, ":00" is appended and the seconds are
            // selected, so "07" becomes "07:00" with "00" selected.
            if(tb.Text.Length == 2)
            {
                tb.Text = tb.Text + ":00";
                tb.Select(3, 2);
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Any key pressed while the name is still a default "Task 1" to "Task 8" clears it
            // first.
            if(tb.Text.CompareTo("Task 1") == 0 || tb.Text.CompareTo("Task 2") == 0 ||
               tb.Text.CompareTo("Task 3") == 0 || tb.Text.CompareTo("Task 4") == 0 ||
               tb.Text.CompareTo("Task 5") == 0 || tb.Text.CompareTo("Task 6") == 0 ||
               tb.Text.CompareTo("Task 7") == 0 || tb.Text.CompareTo("Task 8") == 0 )
                tb.Text = "";
        }
    }
}
