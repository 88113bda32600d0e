// Stand-in for the game: a peer's network socket, of which the add-on reads the host name.
public interface ISocket
{
    string GetHostName();
}
