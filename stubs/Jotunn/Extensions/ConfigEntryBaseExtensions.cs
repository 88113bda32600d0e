// Replacement for Jotunn: the Jotunn.Extensions namespace. The add-on imports it but calls none
// of its members, so this class is empty; it is here so the namespace exists.
namespace Jotunn.Extensions
{
    public static class ConfigEntryBaseExtensions
    {
    }
}
