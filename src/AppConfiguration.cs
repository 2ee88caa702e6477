/*
 * Holds the timer's saved settings and the static application state around them: JSON persistence
 * to a file, license-key checks, and placement and tracking of child windows. The settings live in
 * one shared instance, AppContext.conf. LoadFromFile replaces it wholesale and SaveToFileAsync
 * writes it out, and both apply the saved opacity to the main window. Key checks either match a
 * built-in list or read a verification response that VerifyKeyWeb stored earlier in the current
 * user's registry. Child windows opened through ShowChildWindow are recorded against their parent
 * in one dictionary, so CloseChild, GetChild and CloseChildren only see windows opened that way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ProductivityTimer
{
    /// <summary>
    /// Json.NET serializes this object through its public fields; the time fields are written as
    /// multiples of 60, so change_yellow_time is 180 and change_red_time is 60.
    /// </summary>
    class AppConfiguration
    {
        /// <summary>
        /// These are the values that count_type takes.
        /// </summary>
        public const int count_type_count_down = 0;
        public const int count_type_count_up = 1;
        public const int count_type_count_stopwatch = 2;
        public int count_type = 0;
        public bool auto_restart = false;
        public int time_set = 600;
        public bool show_extended_time = false;
        public int timer_style = 0;
        public bool change_circle_color = true;
        public int change_yellow_time = 60 * 3;
        public int change_red_time = 60 * 1;
        public bool change_yellow = true;
        public bool change_red = true;
        public bool black_white = false;
        public bool red_background = true;
        public bool double_digits = false;
        public bool full_time_circle_animation = true;
        public bool change_number_color = false;
        public NotificationSettings not_settings_main = new NotificationSettings();
        public int timeout_display = 0;
        public bool timeout_sound = true;
        public bool ticking_sound = false;
        public bool notification_sound = false;
        public bool auto_progress = false;
        public bool pm_notification_sound = true;
        public bool show_full_digits = false;
        public bool short_break = true;
        public int short_break_time = 60 * 5;
        public int long_break_time = 60 * 20;
        public int long_break_after = 4;
        public bool long_break = false;
        public float scale = 1.0f;
        public NotificationSettings not_settings_pomodoro = new NotificationSettings();
        /// <summary>
        /// LoadFromFile overwrites this with time_set, so a saved value never survives a reload.
        /// </summary>
        public int time_using = 600;
        /// <summary>
        /// There are always eight slots, and the constructor loop and TasksCount both rely on that
        /// length.
        /// </summary>
        public PmTask[] tasks = new PmTask[8] { new PmTask(), new PmTask(), new PmTask(), new PmTask(), new PmTask(), new PmTask(), new PmTask(), new PmTask() };
        public int opacity_option = 0;
        public int timeout_sound_index = 0;

        public AppConfiguration()
        {
            // A fresh configuration is named Task 1 through Task 8 with only the first enabled, so
            // TasksCount returns 1 for it.
            for (int n = 0; n < 8; n++)
            {
                tasks[n].name = "Task " + (n + 1);
            }
            tasks[0].enabled = true;
        }

        /// <summary>
        /// ValidKey accepts these keys on an exact CompareTo match, without any stored web
        /// response.
        /// </summary>
        public static List<string> keiz = new List<string>(new string [] { "LICENSE_KEY_PLACEHOLDER_01", "LICENSE_KEY_PLACEHOLDER_02", "LICENSE_KEY_PLACEHOLDER_03", 
            "LICENSE_KEY_PLACEHOLDER_04", "LICENSE_KEY_PLACEHOLDER_05", "LICENSE_KEY_PLACEHOLDER_06", "LICENSE_KEY_PLACEHOLDER_07", "LICENSE_KEY_PLACEHOLDER_08", "LICENSE_KEY_PLACEHOLDER_09", "LICENSE_KEY_PLACEHOLDER_10"});

        /// <summary>
        /// This is a relative path, so it resolves against the process's current working directory.
        /// </summary>
        public static string ConfigFile = "timer.data";

        /// <summary>
        /// Whatever instance it is called on, this serializes the shared AppContext.conf, and an
        /// empty filename falls back to ConfigFile.
        /// </summary>
        public async Task SaveToFileAsync(string filename = "")
        {
            if(filename.Length < 1)
            {
                filename = ConfigFile;
            }
            //convert package to string
            string theJson = JsonConvert.SerializeObject(AppContext.conf);

            File.WriteAllText(filename, theJson);
            // An opacity_option outside 0..3 throws here, after the file has already been written.
            MainWindow.current.Opacity = target_opacity_list[AppContext.conf.opacity_option];
        }

        /// <summary>
        /// Indexed by opacity_option; for options 0..3 these equal LoadFromFile's 1.0 - option *
        /// 0.25.
        /// </summary>
        public static double[] target_opacity_list = new double[]{ 1.0, 0.75, 0.5, 0.25 };

        /// <summary>
        /// Counts slots up to and including the last enabled task, gaps included: with tasks 0 and
        /// 2 enabled, the loop stops at n = 3 and returns 3, and with none enabled it returns 0.
        /// </summary>
        public int TasksCount()
        {
            int n;
            for(n=8;n>0;n--)
            {
                if(AppContext.conf.tasks[n - 1].enabled)
                {
                    break;
                }
            }
            return n;
        }
    }

    class AppContext
    {
        /// <summary>
        /// The client is created on the first VerifyKeyWeb call and then reused for every later
        /// call.
        /// </summary>
        private static System.Net.Http.HttpClient client = null;

        public static AppConfiguration conf = new AppConfiguration();

        public static bool IsPomodoro = false;
        public static int pomodoro_task = -1;
        public static bool ignore_deactivate = false;

        public static string permalink = "YOUR_PRODUCT_PERMALINK";

        /// <summary>
        /// Opens the upgrade prompt centred over the main window, leaving the main window enabled;
        /// an empty link clears visit_upgrade_link and the URL falls back to UpgradeLink.
        /// </summary>
        public static void ShowGoProWindow(string line1 = "Sorry, you need PRO version to do this", 
            string line2 = "Click here to purchase", string link = "", string btn_label = "Purchase")
        {
            var sw = (SoundWindowFree)ShowChildWindow(MainWindow.current, new SoundWindowFree(), 1, false, false);

            sw.line_0.Text = line1;
            sw.line_1.Text = line2;
            sw.btn_upgrade.Content = btn_label;
            sw.visit_upgrade_link = link.Length > 0;
            sw.url_link = link.Length > 0 ? link : UpgradeLink;
        }

        public static async Task VerifyKeyWeb(string key)
        {
            if (client == null)
            {
                // These process-wide protocol settings are applied only once, just before the
                // shared client is created.
                System.Net.ServicePointManager.Expect100Continue = true;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                client = new System.Net.Http.HttpClient();
            }

            var values = new Dictionary<string, string>
            {
                { "product_permalink", permalink },
                { "license_key", key }
            };

            var content = new System.Net.Http.FormUrlEncodedContent(values);

            // A network failure in the post or the read throws out to the caller, because the try
            // block starts below.
            var response = await client.PostAsync("https://api.gumroad.com/v2/licenses/verify", content);


            var responseString = await response.Content.ReadAsStringAsync();

            try
            {
                // The result is discarded; this only confirms that the response is JSON before it
                // is stored.
                JsonConvert.DeserializeObject(responseString);

                // The response is stored whether or not it reports a valid purchase, and
                // ValidateProductKey judges it later; any registry error is swallowed.
                var key2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\LansaNia");
                key2.SetValue("gumroad_response", responseString);
                key2.Close();

                var key3 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\LansaNia");
                key3.SetValue("app_key", key);
                key3.Close();
            }
            catch(Exception ss)
            {
            }
        }

        /// <summary>
        /// The built-in list is checked first, then the stored web response.
        /// </summary>
        public static bool ValidKey(string key)
        {
            foreach(string k in AppConfiguration.keiz)
            {
                if(k.CompareTo(key) == 0)
                {
                    return true;
                }
            }
            return ValidateProductKey(key);
        }

        /// <summary>
        /// Any exception, such as a value that is already absent, is swallowed, and the remaining
        /// deletes are skipped.
        /// </summary>
        public static void ClearKeys()
        {
            try
            {
                var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\LansaNia");

                if (key != null)
                {
                    key.DeleteValue("app_key");
                    key.DeleteValue("gumroad_response");
                    key.Close();
                }
            }
            catch(Exception zz)
            {
            }
        }

        /// <summary>
        /// Returns true only when the stored response's purchase.license_key equals key and
        /// purchase.chargebacked is false; a missing value, unparsable JSON or absent fields throw
        /// inside the try and leave ret false.
        /// </summary>
        public static bool ValidateProductKey(string key)
        {
            bool ret = false;
            try
            {
                var reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\LansaNia");

                if (reg != null)
                {
                    var responseString = (string)reg.GetValue("gumroad_response");
                    if (responseString != null)
                    {
                        reg.Close();
                    }

                    dynamic p = JsonConvert.DeserializeObject(responseString);
                    if (key.CompareTo((string)p["purchase"]["license_key"]) == 0 && p["purchase"]["chargebacked"] == false)
                    {
                        ret = true;
                    }
                }
            }
            catch(Exception mm)
            {
            }
            return ret;
        }

        /// <summary>
        /// A missing file or bad JSON is swallowed, leaving the previous conf in place.
        /// </summary>
        public static void LoadFromFile(string filename = "")
        {
            try
            {
                if (filename.Length < 1)
                {
                    filename = AppConfiguration.ConfigFile;
                }
                conf = JsonConvert.DeserializeObject<AppConfiguration>(File.ReadAllText(filename));

                // The countdown restarts from the configured length rather than any saved
                // remaining time.
                conf.time_using = conf.time_set;

                // Option 2 gives 1.0 - 0.5 = 0.5.
                MainWindow.current.Opacity = (1.0 - (conf.opacity_option * 0.25));                
            }
            catch
            {
            }
        }

        public static string UpgradeLink = "https://www.lansania.com/productivity-timer-pro";

        /// <summary>
        /// Position 1 centres the child, 2 places it beside the parent, and any other value places
        /// it at the parent's corner.
        /// </summary>
        public static System.Windows.Window ShowChildWindow(System.Windows.Window parent, System.Windows.Window child, int position = 2, bool close_parent = false, bool disable_parent = false)
        {
            double pd_offset = parent.Top;

            if(parent == MainWindow.current)
            {
                // In pomodoro mode the main window's effective top moves down by 21% of its
                // height, so a height of 400 gives an offset of 84.
                pd_offset += (IsPomodoro ? 0.21 : 0.0) * parent.Height;
            }

            double margin = 8;
            if (position == 1)
            {
                //position = 1 : show in middle
                child.Top = pd_offset + (parent.Height - child.Height) * 0.5;
                child.Left = parent.Left + (parent.Width - child.Width) * 0.5;
            }
            else
            if (position == 2)
            {
                //position = 2 : show in right of parent
                child.Left = parent.Left + parent.Width + margin;
                child.Top = pd_offset;

                // If the child would cross the work area's width, it flips to the left side: Left
                // 1500, Width 300, child 200 and work area 1920 give 2000 >= 1920, so the child's
                // Left becomes 1500 - 200 - 8 = 1292.
                if (parent.Left + parent.Width + child.Width >= System.Windows.SystemParameters.WorkArea.Width)
                {
                    child.Left = parent.Left - child.Width - margin;
                }

                // The bottom edge is kept inside the work area height.
                if(child.Top > System.Windows.SystemParameters.WorkArea.Height - child.Height)
                {
                    child.Top = System.Windows.SystemParameters.WorkArea.Height - child.Height;
                }
            }
            else
            {
                //position = 0 : show in same place as parent
                child.Left = parent.Left;
                child.Top = pd_offset;
            }

            // Showing the same child again overwrites its recorded parent.
            links[child] = parent;

            // CloseChild is what re-enables a parent disabled here.
            if (disable_parent)
            {
                parent.IsEnabled = false;
            }
            child.Show();

            // The main window is never closed this way.
            if (close_parent && parent != MainWindow.current)
            {
                parent.Close();
            }

            return child;
        }

        /// <summary>
        /// Windows not recorded in links are neither closed nor touched.
        /// </summary>
        public static void CloseChild(System.Windows.Window child)
        {
            if (child == null)
                return;

            if (links.ContainsKey(child))
            {
                try
                {
                    var parent = links[child];
                    // The entry is removed before closing, and the parent is re-enabled whether or
                    // not it was disabled.
                    links.Remove(child);
                    child.Close();
                    parent.IsEnabled = true;
                }
                catch(Exception)
                {
                }
            }
        }

        public static void OpenLink(string url)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Returns whichever matching child the dictionary enumerates first, or null.
        /// </summary>
        public static System.Windows.Window GetChild(System.Windows.Window parent)
        {
            foreach(var child in links.Keys)
            {
                if(links[child] == parent)
                {
                    return child;
                }
            }
            return null;
        }

        public static void CloseChildren(System.Windows.Window parent)
        {
            // Matches are gathered first because removing keys while enumerating links would
            // throw.
            List<System.Windows.Window> rem = new List<System.Windows.Window>();
            foreach(var child in links.Keys)
            {
                if (links[child] == parent)
                {
                    rem.Add(child);
                }
            }

            foreach(var child in rem)
            {
                // Recursing first closes grandchildren before their parent; the parent passed in
                // is not re-enabled.
                CloseChildren(child);
                child.Close();
                links.Remove(child);
            }
        }

        /// <summary>
        /// Maps each child window to the window it was opened from.
        /// </summary>
        static Dictionary<System.Windows.Window, System.Windows.Window> links = new Dictionary<System.Windows.Window, System.Windows.Window>();

        public static bool IsPro = false;
    }
}
