using System;

public class Menu
{
    public void startAt(MyVector menuItems, int pos)
    {
        throw new NotImplementedException();
    }

    public void startWithoutCloseButton(MyVector menuItems, int pos)
    {
        throw new NotImplementedException();
    }
}
