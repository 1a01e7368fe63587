/*
 * Console.Reset casts its processor and video processor to this and calls Reset.
 */
namespace ElsaNex.Core
{
    public interface IReset
    {
        void Reset();
    }
}
