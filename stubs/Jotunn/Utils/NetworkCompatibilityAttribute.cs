// Replacement for Jotunn: NetworkCompatibility, the attribute declaring how a mod's presence and
// version are checked between client and server. Nothing checks it in the stand-in world.
using System;

namespace Jotunn.Utils
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }

        public CompatibilityLevel EnforceModOnClients { get; }

        public VersionStrictness EnforceSameVersion { get; }
    }
}
