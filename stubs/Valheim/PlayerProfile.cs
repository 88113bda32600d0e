// Stand-in for the game: the local player's profile.
public class PlayerProfile
{
    private readonly long _id;

    public PlayerProfile(long id)
    {
        _id = id;
    }

    public long GetPlayerID() => _id;
}
