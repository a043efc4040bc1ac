// Imported by Core/Obvitia.cs, which uses nothing in it.
namespace ElleVia.Utf8.Advanced
{
}
