// Replacement for Jotunn: NetworkManager.AddRPC, making a mod's CustomRPC, and the object whose
// coroutines run the RPC handlers.
using System.Collections;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public class NetworkManager
    {
        private static NetworkManager _instance;

        private Runner _runner;

        public static NetworkManager Instance
        {
            get { return _instance ?? (_instance = new NetworkManager()); }
        }

        public CustomRPC AddRPC(string name, CustomRPC.CoroutineHandler serverReceive, CustomRPC.CoroutineHandler clientReceive)
        {
            BepInPlugin mod = Assembly.GetCallingAssembly().GetTypes()
                .Select(type => (BepInPlugin)System.Attribute.GetCustomAttribute(type, typeof(BepInPlugin)))
                .FirstOrDefault(found => found != null);
            return new CustomRPC(mod, name, serverReceive, clientReceive);
        }

        /// <summary>Starts a handler's coroutine on a live object, made again if it was destroyed.</summary>
        internal void Run(IEnumerator routine)
        {
            if (_runner == null)
            {
                GameObject host = new GameObject("Jotunn");
                Object.DontDestroyOnLoad(host);
                _runner = host.AddComponent<Runner>();
            }
            _runner.StartCoroutine(routine);
        }

        internal sealed class Runner : MonoBehaviour
        {
        }
    }
}
