// Stand-in for the game: a package of values written and read in order.
using System.IO;

public class ZPackage
{
    private readonly MemoryStream _stream = new MemoryStream();
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage()
    {
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        _writer.Write(data);
        _stream.Position = 0;
    }

    public ZPackage(string base64) : this(System.Convert.FromBase64String(base64))
    {
    }

    public void Write(float value) => _writer.Write(value);
    public void Write(string value) => _writer.Write(value);
    public void Write(int value) => _writer.Write(value);
    public void Write(long value) => _writer.Write(value);
    public void Write(bool value) => _writer.Write(value);
    public void Write(ZDOID value)
    {
        _writer.Write(value.UserID);
        _writer.Write(value.ID);
    }

    public string ReadString() => _reader.ReadString();
    public float ReadSingle() => _reader.ReadSingle();
    public int ReadInt() => _reader.ReadInt32();
    public long ReadLong() => _reader.ReadInt64();
    public bool ReadBool() => _reader.ReadBoolean();
    public ZDOID ReadZDOID() => new ZDOID(_reader.ReadInt64(), _reader.ReadUInt32());

    public int GetPos() => (int)_stream.Position;
    public void SetPos(int pos) => _stream.Position = pos;
    public int Size() => (int)_stream.Length;
    public byte[] GetArray() => _stream.ToArray();
    public string GetBase64() => System.Convert.ToBase64String(GetArray());
}
