// Stand-in for the game: a connected peer, with its connection and socket.
public class ZNetPeer
{
    public long m_uid;
    public ZRpc m_rpc;
    public ISocket m_socket;
}
