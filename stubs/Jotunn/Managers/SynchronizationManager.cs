// Replacement for Jotunn: SynchronizationManager. PlayerIsAdmin is whether the server counts the
// local player as an administrator (a run sets it). AddInitialSynchronization keeps, for each RPC,
// the maker of the package a server sends to each client as it joins. No client joins in the
// stand-in world, so the makers are kept and not called.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Managers
{
    public class SynchronizationManager
    {
        private static SynchronizationManager _instance;

        private readonly List<KeyValuePair<CustomRPC, Func<ZPackage>>> _initial =
            new List<KeyValuePair<CustomRPC, Func<ZPackage>>>();

        public static SynchronizationManager Instance
        {
            get { return _instance ?? (_instance = new SynchronizationManager()); }
        }

        public bool PlayerIsAdmin { get; set; }

        public void AddInitialSynchronization(CustomRPC rpc, Func<ZPackage> packageCreator)
        {
            _initial.Add(new KeyValuePair<CustomRPC, Func<ZPackage>>(rpc, packageCreator));
        }
    }
}
