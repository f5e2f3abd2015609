namespace PhantomMvvmToolkit
{
    /// <summary>
    /// If the event should be thread safe, needs to be ignored, or if it is a normal change.
    /// </summary>
    [System.Flags]
    public enum ChangedEventType
    {
        /// <summary>
        /// Normal is 1, not 0, so a default(ChangedEventType) of 0 matches none of these names but
        /// behaves like Normal.
        /// </summary>
        Normal = 0x01,
        CrossThreadSafe = 0x02,
        IgnoreDelay = 0x04
    }
}
