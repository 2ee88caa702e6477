/*
 * Holds a task's enabled flag, name and time, which defaults to 25 * 60.
 */
namespace ProductivityTimer
{
    class PmTask
    {
        public bool enabled = false;
        public string name = "";
        public int time = 25 * 60;
    }
}
