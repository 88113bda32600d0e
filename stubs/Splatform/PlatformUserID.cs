// Stand-in for the platform layer: PlatformUserID, a user id written as "<platform>_<id>", such
// as "Steam_76561197960287930". It is valid when both parts are there.
namespace Splatform
{
    public readonly struct PlatformUserID
    {
        private readonly string _text;

        public PlatformUserID(string platformUserID)
        {
            _text = platformUserID ?? string.Empty;
        }

        public bool IsValid
        {
            get
            {
                int split = _text == null ? -1 : _text.IndexOf('_');
                return split > 0 && split < _text.Length - 1;
            }
        }

        public override string ToString()
        {
            return _text ?? string.Empty;
        }
    }
}
