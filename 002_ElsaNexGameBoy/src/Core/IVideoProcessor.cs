namespace ElsaNex.Core
{
    public interface IVideoProcessor
    {
        /// <summary>
        /// Frames of the last emulated second.
        /// </summary>
        int FPS { get; }

        ISize ScreenSize { get; }

        double Run(double TimePassed);
    }
}
