/*
 * Plain mutable record for one node: key and value offset-length pairs, a kind byte, parent,
 * first-child and next-sibling ints, and a removal flag.
 */
namespace JsonParsing
{
    internal struct JsonIndexNode
    {
        public int KeyOffset;
        public int KeyLength;
        public int ValueOffset;
        public int ValueLength;
        public byte Kind;
        public int Parent;
        public int FirstChild;
        public int NextSibling;
        public bool IsRemoved;
    }
}
