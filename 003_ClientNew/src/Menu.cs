using System;

/// <summary>
/// A list of commands shown for the player to pick one.
/// </summary>
public class Menu
{
    public bool showMenu;
    public MyVector menuItems;
    public int menuSelectedItem;
    public int pos;

    /// <summary>
    /// Shows the commands with the first one selected.
    /// </summary>
    public void startAt(MyVector menuItems, int pos)
    {
        this.menuItems = menuItems;
        this.pos = pos;
        menuSelectedItem = 0;
        showMenu = true;
    }

    public void startWithoutCloseButton(MyVector menuItems, int pos)
    {
        throw new NotImplementedException();
    }
}
