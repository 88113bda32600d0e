// Replacement for Jotunn: ConfigurationManagerAttributes, the tag object put on a setting's
// description. IsAdminOnly marks a setting the server holds and only an administrator changes.
namespace Jotunn.Configs
{
    public class ConfigurationManagerAttributes
    {
        public bool IsAdminOnly;
    }
}
