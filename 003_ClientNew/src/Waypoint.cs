public class Waypoint
{
    public Waypoint(short xMin, short yMin, short xMax, short yMax, bool status, bool isOffline, string name)
    {
    }
}
