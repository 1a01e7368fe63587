/*
 * A named control, such as a pad button, belonging to one controller.
 */
namespace ElsaNex.Core
{
    public interface IControl
    {
        string Name { get; }

        IController Controller { get; }
    }
}
