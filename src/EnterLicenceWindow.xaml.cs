/*
 * Takes a licence key typed by the user. ConfirmCode first awaits AppContext.VerifyKeyWeb and then
 * asks AppContext.ValidKey about the same text. A valid key resets state through
 * ResetWindow.ResetAll, stores the key in the current user's registry, sets AppContext.IsPro and
 * shows a success message. An invalid key closes the dialog and shows an error over the settings
 * window, or the main window when no settings window is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Microsoft.Win32;
using Newtonsoft.Json;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for EnterLicenceWindow.xaml
    /// </summary>
    public partial class EnterLicenceWindow : Window
    {
        /// <summary>
        /// Set by the constructor and cleared in Window_Closing.
        /// </summary>
        public static EnterLicenceWindow current;

        public EnterLicenceWindow()
        {
            InitializeComponent();
            current = this;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Started from the confirm button and the Return key. ValidKey reads keyInput.Text after
        /// the await, so it checks the text present when the web verification finishes.
        /// </summary>
        private async void ConfirmCode()
        {
            await AppContext.VerifyKeyWeb(keyInput.Text);

            if (AppContext.ValidKey(keyInput.Text))
            {
                // The reset runs before IsPro is set and before the key is stored.
                ResetWindow.ResetAll();

                // CreateSubKey opens the subkey or creates it; the key text is stored under the
                // value name app_key.
                RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\LansaNia");
                key.SetValue("app_key", keyInput.Text);
                key.Close();

                AppContext.IsPro = true;

                AppContext.CloseChild(this);
                // Closes the settings window too, so the success message is shown over the main
                // window.
                MainWindow.current.CloseSettingsWindow();

                SoundWindowFree window1 = (SoundWindowFree)AppContext.ShowChildWindow(MainWindow.current, new SoundWindowFree(), 1);
                // The SoundWindowFree message window is reused with replaced text, an OK button
                // and its upgrade-link flag cleared.
                window1.line_0.Text = "SUCCESS, TIMER UNLOCKED!";
                window1.line_1.Text = "Thank you for using our timer.";
                window1.btn_upgrade.Content = "OK";
                window1.visit_upgrade_link = false;
            }
            else
            {
                AppContext.CloseChild(this); 
                // The error's parent is the settings window when it is open, otherwise the main
                // window.
                Window win = SettingsWindow.current == null ? MainWindow.current : SettingsWindow.current;
                SoundWindowFree window = (SoundWindowFree)AppContext.ShowChildWindow(win, new SoundWindowFree(), 2);
                window.line_0.Text = "Entered code appears to be invalid.";
                window.line_1.Text = "Please check your code and try agian.";
                window.btn_upgrade.Content = "OK";
                window.visit_upgrade_link = false;
            }
            
        }

        private void btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            ConfirmCode();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                AppContext.ignore_deactivate = true;
                AppContext.CloseChild(this);
            }
        }

        private void keyInput_KeyDown(object sender, KeyEventArgs e)
        {
            // While the placeholder text is still there, any key press selects all of it so the
            // typed text replaces it.
            if(keyInput.Text == "enter code here")
            {
                keyInput.SelectionStart = 0;
                keyInput.SelectionLength = keyInput.Text.Length;
            }
            
            if (e.Key == Key.Return)
            {
                ConfirmCode();
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        private void keyInput_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Focus clears the placeholder only when it is unchanged; text the user typed is kept.
            if(tb.Text.CompareTo("enter code here") == 0)
            {
                tb.Text = "";
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            current = null;
        }

        /// <summary>
        /// Losing focus closes the dialog without checking the key. Focus then goes back to the
        /// settings window if the pointer is over it; otherwise the settings window is closed too.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }
            AppContext.CloseChild(this);
            if (SettingsWindow.current != null)
            {
                if (SettingsWindow.current.mouse_in)
                {
                    SettingsWindow.current.Activate();
                }
                else
                {
                    MainWindow.current.CloseSettingsWindow();
                }
            }
        }
    }
}
