/// <summary>
/// Two global flags, explode and isAttack, held in static fields with no instance state.
/// </summary>
public class MobCapcha
{
    public static bool explode;
    public static bool isAttack;
}
