// Stand-in for the game's classes that the plug-in reads. The game's side (the example, the tests)
// sets these statics; the environment answers the day and the day fraction set on it.
public class Player
{
    public static Player m_localPlayer;
}

public class Hud
{
    public static Hud instance;
}

public class ZNet
{
    public static ZNet instance;
}

public class EnvMan
{
    public static EnvMan instance;

    public int Day;
    public float DayFraction;

    public int GetDay() => Day;

    public float GetDayFraction() => DayFraction;
}
