namespace Classes.Config
{
    /// <summary>
    /// States of the main timer, kept as an int in MainWindow.timer_state. Ready is 0, so callers
    /// that test timer_state == 0 read it as "stopped".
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
