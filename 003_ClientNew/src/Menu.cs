using System;

/// <summary>
/// A list of commands shown for the player to pick one.
/// </summary>
public class Menu
{
    public MyVector menuItems;
    public int pos;
    public int selected;
    public bool showCloseButton;
    public bool showMenu;

    public void startAt(MyVector menuItems, int pos)
    {
        // The menu opens with these commands at position pos.
        this.menuItems = menuItems;
        this.pos = pos;
        selected = 0;
        showCloseButton = true;
        showMenu = true;
    }

    public void startWithoutCloseButton(MyVector menuItems, int pos)
    {
        // A menu whose only way out is one of its commands.
        startAt(menuItems, pos);
        showCloseButton = false;
    }
}
