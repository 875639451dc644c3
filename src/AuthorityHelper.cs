/*
 * Hands control of a networked castle or production item to one player's client and takes it back.
 * Giving control assigns client authority and makes the NetworkTransform sync from client to
 * server, so that client's movement drives the item. Removing control clears authority and
 * restores server-to-client sync to observers.
 */
using Mirror;
using UnityEngine;

public class AuthorityHelper : Singleton<AuthorityHelper>
{

    /// <summary>
    /// Unlike the ProductionObject overload, this does not clear an existing owner first.
    /// </summary>
    public void GiveItemAuthority(Player player, CastleObject item)
    {
        NetworkConnectionToClient connectionToClient = player.GetComponent<NetworkIdentity>().connectionToClient;

        item.gameObject.GetComponent<NetworkIdentity>().AssignClientAuthority(connectionToClient);
        item.gameObject.GetComponent<NetworkTransform>().syncDirection = SyncDirection.ClientToServer;

    }
    public void GiveItemAuthority(Player player, ProductionObject item)
    {
        // Clears any earlier owner and resets the sync settings before the new owner is assigned.
        RemoveItemAuthority(item);

        NetworkConnectionToClient connectionToClient = player.GetComponent<NetworkIdentity>().connectionToClient;

        item.gameObject.GetComponent<NetworkIdentity>().AssignClientAuthority(connectionToClient);
        item.gameObject.GetComponent<NetworkTransform>().syncDirection = SyncDirection.ClientToServer;

    }
    public void RemoveItemAuthority(CastleObject item)
    {
        item.gameObject.GetComponent<NetworkIdentity>().RemoveClientAuthority();
        // Restores sync to observers and server direction, so the server's position is again sent
        // to the clients.
        item.gameObject.GetComponent<NetworkTransform>().syncMode = SyncMode.Observers;
        item.gameObject.GetComponent<NetworkTransform>().syncDirection = SyncDirection.ServerToClient;
    }
    public void RemoveItemAuthority(ProductionObject item)
    {
        item.gameObject.GetComponent<NetworkIdentity>().RemoveClientAuthority();
        item.gameObject.GetComponent<NetworkTransform>().syncMode = SyncMode.Observers;
        item.gameObject.GetComponent<NetworkTransform>().syncDirection = SyncDirection.ServerToClient;
    }
}
