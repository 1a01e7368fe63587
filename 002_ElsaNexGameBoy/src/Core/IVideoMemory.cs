/*
 * Memory sends 8000-9FFF here, moved up by 2000 when BNK chooses video bank 1, and reaches OAM
 * through GetSprites, four bytes a sprite.
 */
namespace ElsaNex.Core
{
    public interface IVideoMemory
    {
        IAttributeTable[] GetAttributeTables();

        IMap[] GetMaps();

        INameTable[] GetNameTables();

        IPalette GetPalette(int Index);

        IPalette[] GetPalettes();

        IPatternTable GetPatternTable(int Index);

        IPatternTable[] GetPatternTables();

        ISprite[] GetSprites();

        byte ReadU8(int Address);

        ushort ReadU16(int Address);

        void WriteU8(int Address, byte Value);

        void WriteU16(int Address, ushort Value);
    }
}
