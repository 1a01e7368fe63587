namespace ElsaNex.Core
{
    /// <summary>
    /// A pad of controls; the indexer reads and sets a control's state, 1 pressed and 0 released.
    /// </summary>
    public interface IController
    {
        IConsole Console { get; }

        IControl[] ControlArray { get; }

        string Name { get; }

        bool Enabled { get; set; }

        int this[IControl Control] { get; set; }
    }
}
