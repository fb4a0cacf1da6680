/*
 * Stand-in for the Unity engine (plain, not a rebuilt engine): the networking part. The host is
 * the server unless a test sets NetworkServer.active to false; Spawn only records the object.
 */
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active = true;
        public static readonly List<GameObject> spawned = new List<GameObject>();

        public static void Spawn(GameObject obj) => spawned.Add(obj);
    }

    public class NetworkIdentity : Behaviour
    {
    }
}
