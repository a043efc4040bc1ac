/*
 * Declares six internal byte constants, each equal to the number in its name.
 */
namespace JsonParsing
{
    internal static class PacketKinds
    {
        public const byte Code0 = 0;
        public const byte Code2 = 2;
        public const byte Code4 = 4;
        public const byte Code1 = 1;
        public const byte Code3 = 3;
        public const byte Code5 = 5;
    }
}
