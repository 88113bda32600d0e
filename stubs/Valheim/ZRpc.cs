// Stand-in for the game: one peer connection's remote calls.
public class ZRpc
{
}
