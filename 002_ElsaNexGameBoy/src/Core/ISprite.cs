namespace ElsaNex.Core
{
    public interface ISprite
    {
        int X { get; }

        int Y { get; }

        void Draw(int ScanLine, int[] IndexArray, uint[] ColorArray);

        /// <summary>
        /// The sprite's four bytes in OAM.
        /// </summary>
        byte this[int Index] { get; set; }
    }
}
