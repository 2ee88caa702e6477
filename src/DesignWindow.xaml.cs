/*
 * Edits the timer's appearance settings in a child dialog, keeping a working copy of each setting
 * in public fields that LoadProperties fills from AppContext.conf when the window initializes and
 * btn_confirm_Click writes back and saves. Timer style, black-and-white and double digits are also
 * written into AppContext.conf as soon as they are toggled, so the main window previews them, and
 * opacity is applied straight to MainWindow; the constructor records the three conf values so
 * Cancelled can put them back. Escape, the close button and losing focus all cancel and close
 * through AppContext.CloseChild. The style, timeout-display and opacity groups stay mutually
 * exclusive through their ValueChanged handlers.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Classes.Config;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for DesignWindow.xaml
    /// </summary>
    public partial class DesignWindow : Window
    {
        /// <summary>
        /// Set by the constructor and cleared in Window_Closing, so it is null once this dialog has
        /// closed.
        /// </summary>
        public static DesignWindow current;

        /// <summary>
        /// Only 0 and 1 have a matching option, option_style_0 and option_style_1; any other value
        /// checks neither in LoadProperties but is still saved back on confirm.
        /// </summary>
        public int timer_style = 0;
        public bool black_white;
        public bool double_digits;
        public bool full_time_circle_animation;
        public bool change_circle_color;
        public bool change_number_color;

        /// <summary>
        /// Thresholds in seconds, read from it_yellow and it_red with Seconds() on confirm and
        /// shown again with SetTime on load.
        /// </summary>
        public int change_yellow_time;
        public int change_red_time;
        public bool change_yellow;
        public bool change_red;

        /// <summary>
        /// 0 selects option_show_icon and 1 selects option_show_00.
        /// </summary>
        public int timeout_display;
        public bool red_background;

        /// <summary>
        /// Index 0 to 3 into the opacity options; the main window's opacity is 1 - index * 0.25, so
        /// 0 gives 1.0 and 3 gives 0.25.
        /// </summary>
        public int opacity_option;

        /// <summary>
        /// Conf values as they stood when the dialog opened. Only these three settings are written
        /// to conf before confirm, so only they need restoring on cancel.
        /// </summary>
        private bool init_double_digit;
        private int init_timer_style;
        private bool init_bw;

        public DesignWindow()
        {
            InitializeComponent();
            current = this;
            init_double_digit = AppContext.conf.double_digits;
            init_timer_style = AppContext.conf.timer_style;
            init_bw = AppContext.conf.black_white;
        }

        /// <summary>
        /// A left-button press anywhere on the window starts a drag that moves it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Reads the checkbox states into the fields, then copies every field into AppContext.conf.
        /// timer_style, timeout_display and opacity_option are not read from controls here; their
        /// ValueChanged handlers keep them current.
        /// </summary>
        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            /// save changes
            black_white = option_bw.Checked;
            double_digits = option_double_digits.Checked;
            full_time_circle_animation = option_full_circle_animation.Checked;
            change_circle_color = option_change_circle_color.Checked;
            change_number_color = option_change_number_color.Checked;
            change_red = option_change_red.Checked;
            change_yellow = option_change_yellow.Checked;
            red_background = option_red_background.Checked;

            // Both times are read even when their colour change is unchecked, so the value in a
            // disabled input is still stored.
            change_yellow_time = it_yellow.Seconds();
            change_red_time = it_red.Seconds();

            AppContext.conf.timer_style = timer_style;
            AppContext.conf.black_white = black_white;
            AppContext.conf.double_digits = double_digits;
            AppContext.conf.full_time_circle_animation = full_time_circle_animation;
            AppContext.conf.change_circle_color = change_circle_color;
            AppContext.conf.change_number_color = change_number_color;
            AppContext.conf.change_yellow_time = change_yellow_time;
            AppContext.conf.change_red_time = change_red_time;
            AppContext.conf.change_yellow = change_yellow;
            AppContext.conf.change_red = change_red;
            AppContext.conf.timeout_display = timeout_display;
            AppContext.conf.red_background = red_background;
            AppContext.conf.opacity_option = opacity_option;

            // The call is not awaited, so the dialog goes on closing without waiting for the save
            // to finish.
            AppContext.conf.SaveToFileAsync("");

            // Set before closing, so the Deactivated raised by the close does not cancel the
            // values just saved.
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
            // Rebuilds and re-lays out the main window so the confirmed style and colours take
            // effect.
            MainWindow.current.AdjustPomodoro();
            MainWindow.current.ResizeWindow(MainWindow.current.ActualWidth, MainWindow.current.ActualHeight);
            // A running timer (timer_state not Ready) redraws its current second with the new look.
            // Otherwise the stopped timer is handled through TimerStop.
            if(MainWindow.current.timer_state != (int)TimerState.Ready)
            {
                MainWindow.current.timerDisplay.SecondChanged(true);
            } else
            {
                MainWindow.current.TimerStop();
            }
            // Closes the parent settings window too, so confirming returns straight to the main
            // window.
            MainWindow.current.CloseSettingsWindow();

        }


        /// <summary>
        /// Copies conf into the fields, clears every option, then checks only those matching the
        /// loaded values. An out-of-range style, timeout display or opacity leaves that whole group
        /// unchecked.
        /// </summary>
        private void LoadProperties()
        {
            timer_style = AppContext.conf.timer_style;
            black_white = AppContext.conf.black_white;
            double_digits = AppContext.conf.double_digits;
            full_time_circle_animation = AppContext.conf.full_time_circle_animation;
            change_circle_color = AppContext.conf.change_circle_color;
            change_number_color = AppContext.conf.change_number_color;

            change_yellow_time = AppContext.conf.change_yellow_time;
            change_red_time = AppContext.conf.change_red_time;
            change_yellow = AppContext.conf.change_yellow;
            change_red = AppContext.conf.change_red;

            timeout_display = AppContext.conf.timeout_display;
            red_background = AppContext.conf.red_background;
            opacity_option = AppContext.conf.opacity_option;

            /// unselect all
            List<PickOption> pick_options = new List<PickOption> {
                option_bw,
                option_change_circle_color,
                option_change_number_color,
                option_double_digits,
                option_full_circle_animation,
                option_opacity_0,
                option_opacity_1,
                option_opacity_2,
                option_opacity_3,
                option_red_background,
                option_show_00,
                option_show_icon,
                option_style_0,
                option_style_1,
                option_change_red,
                option_change_yellow
            };
            foreach (var item in pick_options)
            {
                item.Checked = false;
            }

            if (timer_style == 0) option_style_0.Checked = true;
            else if (timer_style == 1) option_style_1.Checked = true;

            option_bw.Checked = black_white;
            option_double_digits.Checked = double_digits;
            option_full_circle_animation.Checked = full_time_circle_animation;
            option_change_circle_color.Checked = change_circle_color;
            option_change_number_color.Checked = change_number_color;

            option_change_red.Checked = change_red;
            option_change_yellow.Checked = change_yellow;

            it_red.SetTime(change_red_time);
            it_yellow.SetTime(change_yellow_time);

            if (timeout_display == 0) option_show_icon.Checked = true;
            else if (timeout_display == 1) option_show_00.Checked = true;

            option_red_background.Checked = red_background;

            List<PickOption> options_opacity = new List<PickOption>() {
            option_opacity_0,
            option_opacity_1,
            option_opacity_2,
            option_opacity_3
            };
            // For example, opacity_option 2 checks option_opacity_2, while -1 or 4 checks none.
            if (opacity_option > -1 && opacity_option < 4)
            {
                options_opacity[opacity_option].Checked = true;
            }




            // Pro users get every option unlocked through IsPro and EnabledX; for everyone else
            // the lock state is left as it was.
            change_display_lbl.IsEnabled = AppContext.IsPro;
            if (AppContext.IsPro)
            {
                foreach (var item in pick_options)
                {
                    item.IsPro = false;
                    item.EnabledX = true;
                }
            }
            // A time input can be edited only while its colour-change option is checked; the two
            // ValueChanged handlers keep this in step afterwards.
            it_yellow.IsEnabled = option_change_yellow.Checked;
            it_red.IsEnabled = option_change_red.Checked;

            // Runs after the pro block, so double digits stays disabled outside count-down mode
            // even for pro users.
            option_double_digits.EnabledX = (AppContext.conf.count_type == AppConfiguration.count_type_count_down);
            option_double_digits.IsEnabled = option_double_digits.EnabledX;
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            LoadProperties();
        }

        /// <summary>
        /// timer_style becomes 0 whether the box was checked or unchecked, and the new style is
        /// previewed at once through conf.
        /// </summary>
        private void option_style_0_ValueChanged(object sender, EventArgs e)
        {
            if(option_style_0.Checked)
            {
                option_style_1.Checked = false;
            }
            timer_style = 0;

            PreviewTimerStyle(0);
        }

        private void option_style_1_ValueChanged(object sender, EventArgs e)
        {
            if (option_style_1.Checked)
            {
                option_style_0.Checked = false;
            }
            timer_style = 1;

            PreviewTimerStyle(1);
        }

        private void option_double_digits_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// timeout_display becomes 0 even when the box is being unchecked; it is kept only in the
        /// field until confirm.
        /// </summary>
        private void option_show_icon_ValueChanged(object sender, EventArgs e)
        {
            if(option_show_icon.Checked)
            {
                option_show_00.Checked = false;
            }
            timeout_display = 0;
        }

        private void option_show_00_ValueChanged(object sender, EventArgs e)
        {
            if (option_show_00.Checked)
            {
                option_show_icon.Checked = false;
            }
            timeout_display = 1;
        }

        /// <summary>
        /// Shared by the four opacity options: the sender's position in the list gives the index,
        /// and the other three are unchecked. For example, option_opacity_1 sets opacity_option to
        /// 1 and the main window to 0.75; conf is unchanged until confirm.
        /// </summary>
        private void ChangedOpacity(object sender, EventArgs e)
        {
            List<PickOption> option_opacities = new List<PickOption>() { option_opacity_0, option_opacity_1, option_opacity_2, option_opacity_3 };
            PickOption option = (PickOption)sender;
            for (int i = 0; i < option_opacities.Count; i++)
            {
                if(option == option_opacities[i])
                {
                    opacity_option = i;
                    MainWindow.current.Opacity = (1d - (i * 0.25d));
                } else
                {
                    option_opacities[i].Checked = false;
                }
            }
        }

        /// <summary>
        /// Keeps the yellow time input editable only while its option is checked.
        /// </summary>
        private void option_change_yellow_ValueChanged(object sender, EventArgs e)
        {
            it_yellow.IsEnabled = option_change_yellow.Checked;
        }

        private void option_change_red_ValueChanged(object sender, EventArgs e)
        {
            it_red.IsEnabled = option_change_red.Checked;
        }

        /// <summary>
        /// The opacity preview is undone, then the three live-previewed conf values are restored,
        /// and the main window is refreshed only when one of them actually differed.
        /// </summary>
        private void Cancelled()
        {
            // Opacity was previewed only on the window and never written to conf, so the saved
            // conf value restores it.
            MainWindow.current.Opacity = 1d - (AppContext.conf.opacity_option * 0.25d);
            /// uncomfirmed changes
            bool changed = false;
            // The preview handlers wrote straight into conf, so conf is compared with the recorded
            // starting value, not with the fields.
            if (init_timer_style != AppContext.conf.timer_style)
            {
                AppContext.conf.timer_style = init_timer_style;
                changed = true;
            }
            if (init_bw != AppContext.conf.black_white)
            {
                AppContext.conf.black_white = init_bw;
                changed = true;
            }
            if (init_double_digit != AppContext.conf.double_digits)
            {
                AppContext.conf.double_digits = init_double_digit;
                changed = true;
            }
            if (changed)
            {
                RefreshTimerView();
            }
        }

        /// <summary>
        /// Escape cancels and closes just like the close button.
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                Cancelled();
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Cancelled();
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        /// <summary>
        /// Clicking outside cancels and closes this dialog. If the pointer is over the settings
        /// window, focus goes back to it; otherwise the settings window is closed as well.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The flag is one-shot: it is cleared here so that only the Deactivated event raised
            // by the deliberate close is skipped.
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }
            Cancelled();
            AppContext.CloseChild(this);
            if(SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                {
                    SettingsWindow.current.Activate();
                } else
                {
                    MainWindow.current.CloseSettingsWindow();
                }
            }
        }

        private void option_double_digits_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Writes to conf for a live preview, which Cancelled undoes through init_double_digit. A
        /// running timer redraws its current second; a stopped one is reset through TimerStop.
        /// </summary>
        private void option_double_digits_ValueChanged(object sender, EventArgs e)
        {
            AppContext.conf.double_digits = option_double_digits.Checked;
            if(MainWindow.current.timer_state != (int)TimerState.Ready)
            {
                MainWindow.current.timerDisplay.SecondChanged(true);
            } else
            {
                MainWindow.current.TimerStop();
            }
        }

        /// <summary>
        /// The preview goes through conf because AdjustPomodoro and ResizeWindow read the style
        /// from there.
        /// </summary>
        private void PreviewTimerStyle(int style)
        {
            AppContext.conf.timer_style = style;
            RefreshTimerView();
        }

        /// <summary>
        /// The same re-layout that confirm performs, used for live previews and for restoring after
        /// cancel.
        /// </summary>
        private void RefreshTimerView()
        {
            MainWindow.current.AdjustPomodoro();
            MainWindow.current.ResizeWindow(MainWindow.current.ActualWidth, MainWindow.current.ActualHeight);
        }

        /// <summary>
        /// Previews black-and-white through conf; Cancelled restores it from init_bw.
        /// </summary>
        private void option_bw_ValueChanged(object sender, EventArgs e)
        {
            AppContext.conf.black_white = option_bw.Checked;
            RefreshTimerView();
        }
    }
}
