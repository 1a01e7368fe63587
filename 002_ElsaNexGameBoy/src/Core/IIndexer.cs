/*
 * Memory maps I/O registers through this indexer, passing each full address.
 */
namespace ElsaNex.Core
{
    public interface IIndexer
    {
        byte this[int Address] { get; set; }
    }
}
