namespace RalneTor
{
    /// <summary>
    /// Pen connection state, reported by ColorPen to MainWindow.UpdateStatus.
    /// </summary>
    public enum CoreBTStatus
    {
        None,
        Searching,
        Connected,
        Disconnected,
        WatcherStopped
    }

    /// <summary>
    /// Kind of message passed to MainWindow.NotifyUserWithMessage.
    /// </summary>
    public enum NotifyType
    {
        ReportInfoMessage
    }

    /// <summary>
    /// Charging state passed with the battery level; only None is reported.
    /// </summary>
    public enum BatteryStatus
    {
        None
    }
}
