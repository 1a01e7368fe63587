namespace ElsaNex.Core
{
    /// <summary>
    /// Marks the registers that a console looks up by type.
    /// </summary>
    public interface IRegister
    {
    }
}
