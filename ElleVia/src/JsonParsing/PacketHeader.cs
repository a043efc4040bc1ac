namespace JsonParsing
{
    /// <summary>
    /// Fields start at zero or false until they are explicitly assigned.
    /// </summary>
    internal struct PacketHeader
    {
        public int Value1;
        public int Value2;
        public int Value3;
        public int Value4;
        public byte Value5;
        public int Value6;
        public int Value7;
        public int Value8;
        public bool Value9;
    }
}
