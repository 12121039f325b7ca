/// <summary>
/// Session owner and user id, static; the player sets both from its arguments.
/// </summary>
public class login
{
    public static int loginowner;
    public static int loginid;
}
