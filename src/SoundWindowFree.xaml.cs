/*
 * A draggable popup that offers an upgrade. Its upgrade button may open the link taken from
 * AppContext.UpgradeLink, and every exit path closes the window through AppContext.CloseChild.
 * Closing by button or Escape first sets AppContext.ignore_deactivate, so the Deactivated handler
 * that follows skips its own close. Losing focus in any other way closes the popup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProductivityTimer
{
    /// <summary>
    /// Interaction logic for SoundWindowFree.xaml
    /// </summary>
    public partial class SoundWindowFree : Window
    {
        /// <summary>
        /// Points at the open instance while it exists; it is set in the constructor and cleared on
        /// Closing.
        /// </summary>
        public static SoundWindowFree current = null;

        public string url_link = "";

        public SoundWindowFree()
        {
            InitializeComponent();
            current = this;
            url_link = AppContext.UpgradeLink;
        }

        /// <summary>
        /// When false, the upgrade button only closes the window and does not open the link.
        /// </summary>
        public bool visit_upgrade_link = true;

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void btn_upgrade_Click(object sender, RoutedEventArgs e)
        {
            if (visit_upgrade_link)
                AppContext.OpenLink(url_link);

            AppContext.ignore_deactivate = true;
            AppContext.CloseChild(this);
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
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

        /// <summary>
        /// The flag is consumed here, so one deliberate close suppresses exactly one deactivation.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (AppContext.ignore_deactivate)
            {
                AppContext.ignore_deactivate = false;
                return;
            }
            AppContext.CloseChild(this);
        }
    }
}
