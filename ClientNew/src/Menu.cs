using System;

/// <summary>
/// A list of commands shown for the player to pick one.
/// </summary>
public class Menu
{
    public MyVector menuItems;

    public void startAt(MyVector menuItems, int pos)
    {
        // The menu opens with these commands; nothing here draws it, so its position pos is not kept.
        this.menuItems = menuItems;
    }

    public void startWithoutCloseButton(MyVector menuItems, int pos)
    {
        // A menu whose only way out is one of its commands; no close button is drawn here, so it
        // opens as any other.
        startAt(menuItems, pos);
    }
}
