// Imported by Core/Obvitia.cs; nothing in it is used yet.
namespace ElleVia.Utf8.Advanced
{
}
