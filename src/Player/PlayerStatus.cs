namespace QuaroTia.Player
{
    // Player Status
    public enum PlayerStatus
    {
        /// <summary>
        /// These states follow the session life cycle in order from Closed through Closing.
        /// </summary>
        Closed,     // No session.
        Ready,      // Session was created.
        OpenPending,// Session is opening a media source.
        Opened,     // Media source is open, but not playing.
        Started,    // Playback is started.
        Paused,     // Playback is paused.
        Stopped,    // Playback is stopped.
        /// <summary>
        /// Closing lasts until MESessionClosed arrives; a new session should not start during that
        /// wait.
        /// </summary>
        Closing,    // Application has closed the session, but is waiting for MESessionClosed.
    };
}
