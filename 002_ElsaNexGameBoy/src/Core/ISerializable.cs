namespace ElsaNex.Core
{
    /// <summary>
    /// Marks the parts whose state belongs in a saved state.
    /// </summary>
    public interface ISerializable
    {
    }
}
