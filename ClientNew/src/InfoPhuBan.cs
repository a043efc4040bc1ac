/*
 * Holds two life values, two points and a time limit, each replaced whole by its update method.
 */
using System;

public class InfoPhuBan
{
    public int maxLife;
    public int life1;
    public int life2;
    public int point1;
    public int point2;
    public int timeLimit;

    public InfoPhuBan(int value1, int value2, string text1, string text2, int value3, int value4)
    {
    }

    public void updateLife(int value1, int value2, int value3)
    {
        life1 = value2;
        life2 = value3;
    }

    /// <summary>
    /// Points are overwritten with the new values, not added to them.
    /// </summary>
    public void updatePoint(int value1, int value2, int value3)
    {
        point1 = value2;
        point2 = value3;
    }

    /// <summary>
    /// Restarts the countdown at time seconds.
    /// </summary>
    public void updateTime(int value, int time)
    {
        timeLimit = time;
    }
}
