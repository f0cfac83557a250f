// Stand-in for Mirror, which no registry serves: one process is server and local client, as in Mirror's
// host mode, so commands and RPCs run in place.
using System;
using UnityEngine;

namespace Mirror;

public class CommandAttribute : Attribute { }
public class ClientRpcAttribute : Attribute { }
public class ServerAttribute : Attribute { }
public class ServerCallbackAttribute : Attribute { }

public class NetworkConnection { }

public class NetworkIdentity : MonoBehaviour
{
    public uint netId;
    public bool isLocalPlayer;
    public bool AssignClientAuthority(NetworkConnection conn) => true;
}

public class NetworkBehaviour : MonoBehaviour
{
    public bool isServer => true;
    public bool isLocalPlayer => GetComponent<NetworkIdentity>()?.isLocalPlayer == true;
    public uint netId => GetComponent<NetworkIdentity>()?.netId ?? 0;
    public NetworkConnection connectionToClient => NetworkServer.Host;
    public virtual void OnStartServer() { }
    public virtual void OnStartClient() { }
}

public static class NetworkServer
{
    internal static NetworkConnection Host = new NetworkConnection();
    // Starts the object's network side: OnStartServer, then OnStartClient.
    public static void Spawn(GameObject obj)
    {
        foreach (NetworkBehaviour behaviour in obj.GetComponents<NetworkBehaviour>())
        {
            behaviour.OnStartServer();
            behaviour.OnStartClient();
        }
    }
    public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);
}
