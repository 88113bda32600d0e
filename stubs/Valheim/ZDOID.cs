// Stand-in for the game: the id of a saved object, its creator's session and a running number.
public struct ZDOID
{
    public long UserID;
    public uint ID;

    public ZDOID(long user, uint id)
    {
        UserID = user;
        ID = id;
    }

    public static readonly ZDOID None = new ZDOID(0L, 0U);

    public override string ToString() => UserID + ":" + ID;
}
