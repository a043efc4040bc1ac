using System;

public class Menu
{
    public void startAt(MyVector menuVect, int value)
    {
        throw new NotImplementedException();
    }

    public void startWithoutCloseButton(MyVector myVector, int value)
    {
        throw new NotImplementedException();
    }
}
