/// <summary>
/// A map exit. The map loaders clear TileMap.vGo and then only construct the waypoints, so each one
/// adds itself there.
/// </summary>
public class Waypoint
{
    public Waypoint(short xMin, short yMin, short xMax, short yMax, bool status, bool isOffline, string name)
    {
        TileMap.vGo.addElement(this);
    }
}
