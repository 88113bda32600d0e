// Replacement for Jotunn: SynchronizationManager. PlayerIsAdmin is whether the server counts the
// local player as an administrator (a run sets it). AddInitialSynchronization names, for an RPC,
// the maker of the package a server sends to each client as it joins. No client joins in the
// stand-in world, so the maker is not kept.
using System;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private static SynchronizationManager _instance;

        public static SynchronizationManager Instance
        {
            get { return _instance ?? (_instance = new SynchronizationManager()); }
        }

        public bool PlayerIsAdmin { get; set; }

        public void AddInitialSynchronization(CustomRPC rpc, Func<ZPackage> packageCreator)
        {
        }
    }
}
