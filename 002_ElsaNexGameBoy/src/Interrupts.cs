/*
 * Five interrupt flag masks, each a distinct single bit, so several can be combined with bitwise
 * OR.
 */
namespace ElsaNex.GameBoy
{
    public static class Interrupts
    {
        public const int VideoBlank = 1;
        public const int STAT = 2;
        public const int TimerOverflow = 4;
        public const int SerialTransfer = 8;
        public const int ButtonHighToLow = 16;
    }
}
