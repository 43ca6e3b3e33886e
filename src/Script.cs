/// <summary>
/// Static container for the nested Event and Function classes, both declared with no members.
/// </summary>
public static class Script
{
    public class Event
    {

    }

    public class Function
    {

    }
}
