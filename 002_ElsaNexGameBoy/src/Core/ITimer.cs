namespace ElsaNex.Core
{
    /// <summary>
    /// Seconds passed since Reset, with a last-read mark for each object that asks.
    /// </summary>
    public interface ITimer
    {
        double TimePassed { get; }

        /// <summary>
        /// Seconds since the Item's previous call or Reset(Item).
        /// </summary>
        double GetInterval(object Item);

        void Reset();

        void Reset(object Item);
    }
}
