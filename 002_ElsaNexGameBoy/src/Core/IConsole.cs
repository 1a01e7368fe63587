namespace ElsaNex.Core
{
    /// <summary>
    /// One emulated machine: Load builds it for a ROM and Update runs it for the time passed.
    /// </summary>
    public interface IConsole
    {
        IInterface Interface { get; }

        IMemory Memory { get; }

        IVideoMemory VideoMemory { get; }

        IVideoProcessor VideoProcessor { get; }

        IController[] ControllerArray { get; }

        /// <summary>
        /// The pending interrupt bits, one per source.
        /// </summary>
        int InterruptMask { get; set; }

        /// <summary>
        /// The register of exactly type T, or null when this console has none.
        /// </summary>
        T GetRegister<T>() where T : class, IRegister;

        void Load(IInputStream InputStream);

        void Update();

        void Reset();
    }
}
