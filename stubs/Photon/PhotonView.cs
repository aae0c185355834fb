// Stand-in for Photon PUN classic's PhotonView, RPC attribute and targets, Photon.MonoBehaviour and Photon.PunBehaviour.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute {}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;

    internal PhotonMessageInfo(PhotonPlayer sender) { this.sender = sender; }
}

// Views are never synchronized here (no other client), so nothing calls OnPhotonSerializeView.
public class PhotonStream
{
    public bool isWriting { get; private set; }
    /// <summary>
    /// Writes and reads nothing and leaves value unchanged, unlike Photon's stream, which
    /// serializes it.
    /// </summary>
    public void Serialize<T>(ref T value) {}
}

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    public ViewSynchronization synchronization;
    public List<Component> ObservedComponents = new List<Component>();

    public object[] instantiationData { get; internal set; }
    public PhotonPlayer owner { get; internal set; }
    public bool isMine { get { return owner == null ? PhotonNetwork.isMasterClient : owner == PhotonNetwork.player; } }

    public static PhotonView Find(int viewID) { return PhotonNetwork.FindView(viewID); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        bool local = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered
            && (target != PhotonTargets.MasterClient || PhotonNetwork.isMasterClient);
        PhotonNetwork.Rpc(this, methodName, local, parameters);
        PhotonNetwork.StandIn.ToOthers(this, methodName, target, parameters ?? new object[0]);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.Rpc(this, methodName, targetPlayer == PhotonNetwork.player, parameters);
        if (targetPlayer != PhotonNetwork.player) PhotonNetwork.StandIn.ToRemote(targetPlayer, this, methodName, parameters ?? new object[0]);
    }

    void Awake() { if (viewID != 0) PhotonNetwork.Register(this); }
    void OnDestroy() { PhotonNetwork.Unregister(this); }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnJoinedLobby() {}
        public virtual void OnConnectionFail(DisconnectCause cause) {}
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) {}
        public virtual void OnDisconnectedFromPhoton() {}
    }
}
