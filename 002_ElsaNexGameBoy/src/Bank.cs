namespace ElsaNex.GameBoy
{
    /// <summary>
    /// A block of video memory of Size bytes, a power of two. The indexer masks the address to
    /// the size, so a table based at 8800 keeps 9000-97FF at offsets 000-7FF and 8800-8FFF at
    /// 800-FFF.
    /// </summary>
    public class Bank
    {
        public Bank(int Size)
        {
            DataArray = new byte[Size];
        }

        public byte this[int Address]
        {
            get { return DataArray[Address & (DataArray.Length - 1)]; }
            set { DataArray[Address & (DataArray.Length - 1)] = value; }
        }

        private readonly byte[] DataArray;
    }
}
