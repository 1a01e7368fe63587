namespace ElsaNex.Core
{
    /// <summary>
    /// The host program as a console sees it: its settings, its clock, its error report and its
    /// screen.
    /// </summary>
    public interface IInterface
    {
        IOptions Options { get; }

        ITimer Timer { get; }

        void Error(object Sender, string Message);

        /// <summary>
        /// Shows a frame of 256 pixels a line, one 0xRRGGBB value each.
        /// </summary>
        void Present(uint[] ColorArray);
    }
}
