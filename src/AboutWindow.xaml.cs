/*
 * Shows an About window that labels the app as PRO or FREE, lets the user drag it, opens contact,
 * help and home pages in the default browser, and closes on Escape, the close button or loss of
 * focus. Every action that opens a browser or closes the window first sets the shared
 * AppContext.ignore_deactivate flag, so that the Deactivated handler skips its close logic once.
 * The static current field holds the open instance and is cleared when the window closes. Nine
 * right-clicks on the app name in quick succession call AppContext.ClearKeys and show a notice.
 */
using ProductivityTimer;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        private string help_link = "https://www.vendor.example/productivity-timer-tutorials";
        private string homepage = "https://vendor.example";

        /// <summary>
        /// Counts rapid right-clicks on the app name; last_clicked holds the MainWindow.Timestamp
        /// value of the previous click.
        /// </summary>
        private int clicked = 0;
        private double last_clicked = 0;

        /// <summary>
        /// Set in the constructor and reset in Window_Closing, so other windows can test for an
        /// open About window.
        /// </summary>
        public static AboutWindow current; 
        public AboutWindow()
        {
            InitializeComponent();
            lbl_app_name.Text = AppContext.IsPro ? "Productivity Timer PRO" : "Productivity Timer FREE";
            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is no longer down, and the exception is swallowed
            // here.
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch (Exception) { }
        }

        private void link_contact_TouchDown(object sender, TouchEventArgs e)
        {
            // Opening the browser takes focus away, and this flag stops Window_Deactivated from
            // closing the window because of that.
            AppContext.ignore_deactivate = true;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://www.vendor.example/contact/",
                UseShellExecute = true
            });
        }

        private void link_contact_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://www.vendor.example/contact/",
                UseShellExecute = true
            });
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = help_link,
                UseShellExecute = true
            });
        }

        private void TextBlock_TouchDown(object sender, TouchEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = help_link,
                UseShellExecute = true
            });
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The flag is consumed here, so only the first deactivation after it is set is
            // ignored.
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }

            AppContext.CloseChild(this);

            // Losing focus also affects the settings window: it is reactivated if the mouse is
            // over it, and closed through MainWindow otherwise.
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                    SettingsWindow.current.Activate();
                else
                    MainWindow.current.CloseSettingsWindow();
            }
        }

        /// <summary>
        /// The home page opens on button release, while the paired down handlers only mark the
        /// press as handled.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = homepage,
                UseShellExecute = true
            });
        }

        private void TextBlock_TouchUp(object sender, TouchEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = homepage,
                UseShellExecute = true
            });
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling up to handlers on parent elements.
            e.Handled = true;
        }

        private void TextBlock_TouchDown_1(object sender, TouchEventArgs e)
        {
            e.Handled = true;
        }

        private void lbl_app_name_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click counts only if it comes less than one Timestamp unit after the previous one.
            // Example: a click at 10.0 followed by one at 10.6 increments the counter, while one
            // at 11.5 resets it to zero.
            if (MainWindow.Timestamp() -1 < last_clicked)
            {
                clicked++;
                // The first click only restarts the count, so it reaches 8 on the ninth rapid
                // click. It fires once, because further clicks count past 8.
                if (clicked == 8)
                {
                    var form = (SoundWindowFree)AppContext.ShowChildWindow(this, new SoundWindowFree(), 2, false, false);
                    form.line_0.Text = "Application registration is reset now.";
                    form.line_1.Text = "Reset app to go in FREE mode.";
                    form.btn_upgrade.Content = "OK";
                    form.visit_upgrade_link = false;

                    AppContext.ClearKeys();
                }
            }
            else
                clicked = 0;
            last_clicked = MainWindow.Timestamp();
        }
    }
}
