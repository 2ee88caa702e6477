namespace Classes.Config
{
    /// <summary>
    /// States of the main timer, kept as an int in MainWindow.timer_state. Ready, 0, is the
    /// stopped timer.
    /// </summary>
    public enum TimerState
    {
        Ready = 0,
        Playing = 1,
        TimerPause = 2,
        PomodoroBreakFinished = 3,
        PomodoroExtraTimeout = 4
    }
}
