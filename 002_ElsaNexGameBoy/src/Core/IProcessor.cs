/*
 * Console.Update calls Run with slices of at most 0.00001 seconds.
 */
namespace ElsaNex.Core
{
    public interface IProcessor
    {
        void Run(double TimePassed);
    }
}
