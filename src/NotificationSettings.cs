/*
 * Groups notification choices: four fixed alert flags, three custom alerts each paired with a time
 * that defaults to 30, and one extra flag.
 */
namespace ProductivityTimer
{
    internal class NotificationSettings
    {
        public bool on_last_5 = false;
        public bool on_30_seconds = false;
        public bool on_1_minute = false;
        public bool on_5_minute = false;
        public bool custom_0 = false;
        public int custom_0_time = 30;
        public bool custom_1 = false;
        public int custom_1_time = 30;
        public bool custom_2 = false;
        public int custom_2_time = 30;
        public bool extra = false;
    }
}
