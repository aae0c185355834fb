// Stand-in for Photon PUN classic's PhotonNetwork: offline mode, an in-process lobby (no network), RPCs run locally, network instantiation;
// StandIn plays the other side of the network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ConnectionState { Disconnected, Connecting, Connected }
public enum DisconnectCause { ExceptionOnConnect, TimeoutDisconnect, DisconnectByServer }

public class NetworkingPeer
{
    /// <summary>
    /// Only holds the value; nothing here times out on it, as PUN's peer does.
    /// </summary>
    public int DisconnectTimeout;
}

public static class PhotonNetwork
{
    static bool offline, inLobby;
    static ConnectionState state;
    static int lastViewId, epoch;
    static readonly List<Room> listed = new List<Room>();
    static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
    static readonly List<GameObject> instantiated = new List<GameObject>();
    // Online answers come this much game time later, as from a server (a key pressed is released meanwhile).
    const float Latency = 0.2f;
    static readonly List<(float at, int epoch, Action action)> pending = new List<(float, int, Action)>();
    static readonly Dictionary<(Type, string), List<MethodInfo>> rpcMethods = new Dictionary<(Type, string), List<MethodInfo>>();

    static PhotonNetwork()
    {
        EngineHost.OnReset += Reset;
        EngineHost.PreUpdate += Deliver;
        Reset();
    }

    static void Reset()
    {
        offline = inLobby = false;
        state = ConnectionState.Disconnected;
        autoJoinLobby = true;
        room = null;
        player = new PhotonPlayer("");
        networkingPeer = new NetworkingPeer();
        // View IDs come from one counter starting after 1000, whoever owns the object; PUN gives
        // each player its own block of 1000 IDs.
        lastViewId = 1000;
        listed.Clear(); views.Clear(); instantiated.Clear();
        StandIn.Reset();
        Cancel();
    }

    public static bool autoJoinLobby { get; set; }
    public static PhotonPlayer player { get; private set; }
    public static Room room { get; private set; }
    public static NetworkingPeer networkingPeer { get; private set; }
    public static TypedLobby lobby { get; } = new TypedLobby();

    public static ConnectionState connectionState { get { return offline ? ConnectionState.Connected : state; } }
    public static bool connected { get { return connectionState == ConnectionState.Connected; } }
    public static bool connectedAndReady { get { return connected; } }
    public static bool insideLobby { get { return !offline && inLobby; } }

    internal static PhotonPlayer MasterPlayer { get { return room != null ? room.master : offline ? player : null; } }
    public static bool isMasterClient { get { return MasterPlayer == player; } }
    public static bool isNonMasterClientInRoom { get { return room != null && !isMasterClient; } }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            Cancel();
            DropRoom();
            inLobby = false;
            state = ConnectionState.Disconnected;
            offline = value;
            if (value) SendToAll("OnConnectedToMaster");
        }
    }

    // [] Connection and lobby: answers come a little later, as from a server
    public static bool ConnectUsingSettings(string gameVersion)
    {
        offlineMode = false;
        if (state != ConnectionState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        state = ConnectionState.Connecting;
        Later(() => { state = ConnectionState.Connected; AtMaster(); });
        return true;
    }

    public static bool JoinLobby()
    {
        if (offline || state != ConnectionState.Connected) return false;
        Later(() =>
        {
            if (room != null || inLobby) return;
            inLobby = true;
            SendToAll("OnJoinedLobby");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (!offline && state == ConnectionState.Disconnected) return;
        Cancel();
        DropRoom();
        offline = inLobby = false;
        state = ConnectionState.Disconnected;
        SendToAll("OnDisconnectedFromPhoton");
    }

    public static RoomInfo[] GetRoomList()
    {
        return insideLobby ? listed.Where(r => r.visible).Select(r => r.Listing()).ToArray() : new RoomInfo[0];
    }

    // [] Rooms: offline mode answers at once, as PUN does
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!CanEnterRoom("CreateRoom")) return false;
        if (offline) Enter(new Room(roomName, roomOptions), true);
        else Later(() =>
        {
            if (listed.Any(r => r.name == roomName))
            {
                SendToAll("OnPhotonCreateRoomFailed", new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var created = new Room(roomName, roomOptions);
            listed.Add(created);
            Enter(created, true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!CanEnterRoom("JoinRoom")) return false;
        if (offline) Enter(new Room(roomName, null), false);
        else Later(() =>
        {
            Room r = listed.FirstOrDefault(x => x.name == roomName);
            if (r == null) SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" });
            else if (!r.open) SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32764, "Game closed" });
            else if (r.IsFull) SendToAll("OnPhotonJoinRoomFailed", new object[] { (short)32765, "Game full" });
            else Enter(r, false);
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (!CanEnterRoom("JoinRandomRoom")) return false;
        if (offline) Enter(new Room("offline room", null), true);
        else Later(() =>
        {
            Room r = listed.FirstOrDefault(x => x.open && x.visible && !x.IsFull);
            if (r == null) SendToAll("OnPhotonRandomJoinFailed", new object[] { (short)32760, "No match found" });
            else Enter(r, false);
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (offline)
        {
            DropRoom();
            SendToAll("OnLeftRoom");
            return true;
        }
        if (room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + connectionState);
            return false;
        }
        Later(() =>
        {
            if (room == null) return;
            DropRoom();
            SendToAll("OnLeftRoom");
            AtMaster();
        });
        return true;
    }

    // The kicked player's client leaves the room; the others then hear that it left.
    public static bool CloseConnection(PhotonPlayer kickPlayer)
    {
        if (!isMasterClient || room == null)
        {
            Debug.LogError("CloseConnection: Only the masterclient can kick another player.");
            return false;
        }
        if (kickPlayer == null || kickPlayer == player || !room.players.Contains(kickPlayer))
        {
            Debug.LogError("CloseConnection: No such player connected!");
            return false;
        }
        Later(() => { if (room != null && room.players.Contains(kickPlayer)) RemoteLeft(kickPlayer); });
        return true;
    }

    // As PUN: a new master first, then the leaver's objects go (PUN's auto clean-up), then the others hear of it.
    static void RemoteLeft(PhotonPlayer remote)
    {
        PhotonPlayer master = room.master;
        room.Remove(remote);
        if (room.master != master) SendToAll("OnMasterClientSwitched", room.master);
        room.cache.RemoveAll(e => e.owner == remote);
        foreach (GameObject go in instantiated.ToArray())
        {
            if (go && go.GetComponents<PhotonView>().Any(v => v.owner == remote)) Destroy(go);
        }
        SendToAll("OnPhotonPlayerDisconnected", remote);
    }

    static bool CanEnterRoom(string call)
    {
        if (room != null) Debug.LogError(call + " failed. You still have to leave a room to enter another.");
        else if (!connected) Debug.LogError(call + " failed. Client is not on Master Server or not yet ready to call operations.");
        else return true;
        return false;
    }

    static void Enter(Room r, bool created)
    {
        inLobby = false;
        room = r;
        r.Add(player);
        foreach (var e in r.cache) Spawn(e.prefab, Vector3.zero, Quaternion.identity, e.data, e.owner);
        if (created) SendToAll("OnCreatedRoom");
        SendToAll("OnJoinedRoom");
        if (!created) StandIn.Joined(r);
    }

    static void AtMaster()
    {
        if (!autoJoinLobby)
        {
            SendToAll("OnConnectedToMaster");
            return;
        }
        inLobby = true;
        SendToAll("OnJoinedLobby");
    }

    // Leaving a room removes what was instantiated in it, as PUN's cleanup does.
    static void DropRoom()
    {
        if (room == null) return;
        room.Remove(player);
        StandIn.Left(room);
        if (room.playerCount == 0) listed.Remove(room);
        room = null;
        player.ID = -1;
        foreach (GameObject go in instantiated.ToArray()) Destroy(go);
        instantiated.Clear();
    }

    // [] Instantiation and views
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data = null)
    {
        return Spawn(prefabName, position, rotation, data, player);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not MasterClient.");
            return null;
        }
        return Spawn(prefabName, position, rotation, data, null);
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, PhotonPlayer owner)
    {
        if (room == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
            return null;
        }
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        var packed = (object[])Pack(data);
        var go = (GameObject)UnityEngine.Object.Clone(prefab, null, position, rotation, copy =>
        {
            foreach (PhotonView v in copy.GetComponentsInChildren<PhotonView>(true))
            {
                while (views.ContainsKey(++lastViewId)) {}
                v.viewID = lastViewId;
                v.owner = owner;
                v.instantiationData = packed;
                Register(v);
            }
        });
        instantiated.Add(go);
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(owner ?? MasterPlayer), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    public static void Destroy(PhotonView targetView) { Destroy(targetView.gameObject); }

    public static void Destroy(GameObject targetGo)
    {
        if (!targetGo) return;
        foreach (PhotonView v in targetGo.GetComponentsInChildren<PhotonView>(true)) Unregister(v);
        instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    internal static void Register(PhotonView v)
    {
        if (views.TryGetValue(v.viewID, out PhotonView old) && old && !ReferenceEquals(old, v))
            Debug.LogError("PhotonView ID duplicate found: " + v.viewID + ". New: " + v + " old: " + old + ". The new one replaces the old.");
        views[v.viewID] = v;
    }

    internal static void Unregister(PhotonView v)
    {
        if (views.TryGetValue(v.viewID, out PhotonView known) && ReferenceEquals(known, v)) views.Remove(v.viewID);
    }

    internal static PhotonView FindView(int viewID)
    {
        return views.TryGetValue(viewID, out PhotonView v) && v ? v : null;
    }

    // [] RPCs: run at once on this client's object, or on nobody (no other client exists)
    internal static void Rpc(PhotonView view, string methodName, bool local, object[] args, PhotonPlayer sender = null)
    {
        if (room == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return;
        }
        if (!local) return;
        if (!ReferenceEquals(FindView(view.viewID), view))
        {
            Debug.LogError("Received RPC \"" + methodName + "\" for viewID " + view.viewID + " but this PhotonView does not exist!");
            return;
        }
        object[] packed = (args ?? new object[0]).Select(Pack).ToArray();
        int calls = 0;
        foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
        {
            foreach (MethodInfo m in RpcMethods(mb.GetType(), methodName))
            {
                object[] call = Bind(m.GetParameters(), packed, sender ?? player);
                if (call == null) continue;
                calls++;
                try { m.Invoke(mb, call); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
        if (calls == 0)
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with [PunRPC] that takes "
                + packed.Length + " argument(s): " + string.Join(", ", packed.Select(a => a?.GetType().Name ?? "null")));
    }

    static List<MethodInfo> RpcMethods(Type type, string name)
    {
        if (rpcMethods.TryGetValue((type, name), out List<MethodInfo> found)) return found;
        found = new List<MethodInfo>();
        var overridden = new HashSet<MethodInfo>();
        for (Type t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == name && m.IsDefined(typeof(PunRPC), true) && overridden.Add(m.GetBaseDefinition())) found.Add(m);
            }
        }
        return rpcMethods[(type, name)] = found;
    }

    // The call's arguments when they fit the method, with the PhotonMessageInfo last where it is declared.
    static object[] Bind(ParameterInfo[] ps, object[] args, PhotonPlayer sender)
    {
        bool withInfo = ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != args.Length && !withInfo) return null;
        var call = new object[ps.Length];
        for (int i = 0; i < args.Length; i++)
        {
            Type t = ps[i].ParameterType;
            object a = args[i];
            if (a == null ? t.IsValueType : !t.IsInstanceOfType(a) && !(t.IsEnum && a.GetType() == Enum.GetUnderlyingType(t))) return null;
            call[i] = a != null && t.IsEnum ? Enum.ToObject(t, a) : a;
        }
        if (withInfo) call[args.Length] = new PhotonMessageInfo(sender);
        return call;
    }

    // A value as PUN's serialization hands it over: enums as their numbers, arrays and tables copied.
    internal static object Pack(object value)
    {
        if (value is Enum) return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
        if (value is Array arr)
        {
            Type et = arr.GetType().GetElementType();
            Array copy = Array.CreateInstance(et.IsEnum ? Enum.GetUnderlyingType(et) : et, arr.Length);
            for (int i = 0; i < arr.Length; i++) copy.SetValue(Pack(arr.GetValue(i)), i);
            return copy;
        }
        if (value is Hashtable table)
        {
            var copy = new Hashtable();
            foreach (var p in table) copy[Pack(p.Key)] = Pack(p.Value);
            return copy;
        }
        return value;
    }

    // [] Callbacks: sent by name to every active object, as PUN's SendMonoMessage
    static void SendToAll(string message, object arg = null)
    {
        foreach (GameObject go in GameObject.AllInScenes().Where(g => g.activeInHierarchy).ToArray())
        {
            if (go) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    static void Later(Action action)
    {
        pending.Add((Time.realtimeSinceStartup + Latency, epoch, action));
    }

    static void Cancel()
    {
        epoch++;
        pending.Clear();
    }

    static void Deliver()
    {
        while (pending.Count > 0 && pending[0].at <= Time.realtimeSinceStartup + 0.001f)
        {
            var (_, queuedEpoch, action) = pending[0];
            pending.RemoveAt(0);
            if (queuedEpoch == epoch) action();
        }
    }

    // [] For tests and the example: the other side of the network, which no client here can reach
    public static class StandIn
    {
        // The remote clients of this room that have started its game (see ToRemote).
        static readonly HashSet<PhotonPlayer> playing = new HashSet<PhotonPlayer>();

        // A game that a remote commander hosts, as the lobby lists it: its master has made the game's objects as the game's
        // Game.Initialize does (the game, its chat, its own player object in slot 0), kept for whoever joins.
        public static Room AddListedRoom(string name, int maxPlayers, Hashtable props)
        {
            var r = new Room(name, new RoomOptions { maxPlayers = maxPlayers });
            var host = new PhotonPlayer("Host");
            r.Add(host);
            r.SetCustomProperties(props);
            r.lobbyProps = r.customProperties.Keys.OfType<string>().ToArray();
            listed.Add(r);
            Instantiate(r, null, "Game/Game");
            Instantiate(r, null, "Game/Chat");
            Instantiate(r, host, "Game/Player", 0);
            return r;
        }

        // A remote client joins this client's room; null when the server refuses it (the room closed or full).
        public static PhotonPlayer AddRemotePlayer(string name)
        {
            if (room == null) throw new InvalidOperationException("AddRemotePlayer: the local client is not in a room.");
            if (!room.open || room.IsFull) return null;
            var p = new PhotonPlayer(name);
            room.Add(p);
            SendToAll("OnPhotonPlayerConnected", p);
            return p;
        }

        public static void RemoveRemotePlayer(PhotonPlayer remote)
        {
            Check(remote, "RemoveRemotePlayer");
            RemoteLeft(remote);
        }

        // What a remote player does in the lobby, as the game's code on its client sends it: a chat message (Chat.SendChat),
        // its ready (Player.SetReady), its division (Game.SelectDivision; CardID.NONE for a random one).
        public static void Say(PhotonPlayer remote, string message) { Send(Check(remote, "Say"), "ReceiveChat", message); }
        public static void SetReady(PhotonPlayer remote, bool ready) { Send(Check(remote, "SetReady"), "RPC_SetReady", ready); }
        public static void SelectDivision(PhotonPlayer remote, int divisionID) { Send(Check(remote, "SelectDivision"), "RPC_SelectDivision", divisionID, remote); }

        // The connection drops (as on a timeout): the room is left (OnLeftRoom, as LeaveRoom), then OnConnectionFail and
        // OnDisconnectedFromPhoton.
        public static void LoseConnection()
        {
            if (offline || state == ConnectionState.Disconnected) return;
            Cancel();
            bool inRoom = room != null;
            DropRoom();
            inLobby = false;
            state = ConnectionState.Disconnected;
            if (inRoom) SendToAll("OnLeftRoom");
            SendToAll("OnConnectionFail", DisconnectCause.TimeoutDisconnect);
            SendToAll("OnDisconnectedFromPhoton");
        }

        static PhotonPlayer Check(PhotonPlayer remote, string call)
        {
            if (room == null || remote == player || !room.players.Contains(remote)) throw new InvalidOperationException(call + ": not a remote player of this room.");
            return remote;
        }

        // A remote client's PhotonNetwork.Instantiate (owner null: a scene object of the room's master): kept in the
        // room's cache, as the server does, so this client gets it at once if it is in the room, else when it joins.
        static void Instantiate(Room r, PhotonPlayer owner, string prefabName, params object[] data)
        {
            r.cache.Add((prefabName, owner, data));
            if (room == r) Spawn(prefabName, Vector3.zero, Quaternion.identity, data, owner);
        }

        // A remote client's RPC reaching this client: on the object that takes it, the sender's own, else the room's.
        static void Send(PhotonPlayer sender, string methodName, params object[] args)
        {
            PhotonView view = views.Values.Where(v => v && (v.owner == sender || v.owner == null) && Receiver(v, methodName) != null)
                .OrderBy(v => v.owner == null).FirstOrDefault();
            if (view == null) Debug.LogError("A remote client's RPC \"" + methodName + "\" found no PhotonView that takes it.");
            else PhotonNetwork.Rpc(view, methodName, true, args, sender);
        }

        // This client joined a remote master's room: it gets the game's expansions that master's Game.Expansions setter
        // sent (RPC_SetExpansions, buffered), from the room's listed ones; then that master gives it the first free slot,
        // as the game's Game.OnPhotonPlayerConnected does (CreateLocalPlayer, to it alone).
        internal static void Joined(Room r)
        {
            if (r.master == player) return;
            if (r.customProperties["expansions"] is string expansions && expansions.Length > 0)
                Send(r.master, "RPC_SetExpansions", expansions.Split(',').Select(int.Parse).ToArray());
            var taken = r.cache.Where(e => e.prefab == "Game/Player").Select(e => (int)e.data[0]).ToList();
            int slot = 0;
            while (taken.Contains(slot)) slot++;
            Later(() => { if (room == r) Send(r.master, "CreateLocalPlayer", slot); });
        }

        // This client left a room: a remote master's game drops the division it made for this client (the slot no cached
        // player holds), as a division does when its player leaves.
        internal static void Left(Room r)
        {
            r.cache.RemoveAll(e => e.prefab.StartsWith("Cards/Divisions/") && !r.cache.Any(p => p.prefab == "Game/Player" && p.data[0].Equals(e.data[0])));
        }

        // An RPC of this client reaching the other clients of the room.
        internal static void ToOthers(PhotonView view, string methodName, PhotonTargets target, object[] args)
        {
            if (room == null) return;
            foreach (PhotonPlayer remote in room.players.ToArray())
            {
                if (remote != player && (target != PhotonTargets.MasterClient || remote == room.master)) ToRemote(remote, view, methodName, args);
            }
        }

        // What a remote client does with an RPC that reaches it, as the game's code on it answers where the master waits
        // on it: it creates its player object for the slot the master gives it (CreateLocalPlayer: Player.Initialize); told
        // to randomize its division, it picks at random a division of the game's expansions that no one has, and is ready
        // (RPC_RandomizeDivision). In a started game (RPC_StartGame: its level loaded) it is a player who passes: ready,
        // and ready again whenever the master clears its ready (Game.ClearReadies), with no play of its own: a triggered
        // ability of its own that asks for targets or an answer, it cancels (ABILITY_CANCELED).
        internal static void ToRemote(PhotonPlayer remote, PhotonView view, string methodName, object[] args)
        {
            Room r = room;
            if (r == null || !r.players.Contains(remote)) return;
            Action answer = null;
            if (methodName == "CreateLocalPlayer") answer = () => Instantiate(r, remote, "Game/Player", args[0]);
            else if (methodName == "RPC_RandomizeDivision") answer = () =>
            {
                var free = new List<int>();
                foreach (dynamic e in ((dynamic)Receiver(view, methodName)).Expansions)
                    foreach (dynamic d in e.divisions) if (d.IsAvailable) free.Add((int)d.id);
                Send(remote, "RPC_SelectDivision", free[UnityEngine.Random.Range(0, free.Count)], remote);
                Send(remote, "RPC_SetReady", true);
            };
            else if (methodName == "RPC_SelectDivision" && remote == r.master && (int)args[0] != 9999) answer = () =>
            {
                // The remote master's Game.RPC_SelectDivision: the division's scene object for the chooser's slot, if no one has it.
                dynamic game = Receiver(view, methodName);
                string prefab = null;
                foreach (dynamic e in game.Expansions)
                    foreach (dynamic d in e.divisions) if ((int)d.id == (int)args[0]) prefab = "Cards/Divisions/" + d.id;
                int slot = Array.FindIndex((UnityEngine.Component[])game.players, p => p && p.GetComponent<PhotonView>().owner == (PhotonPlayer)args[1]);
                if (prefab == null || slot < 0 || r.cache.Any(e => e.prefab == prefab)) return;
                r.cache.RemoveAll(e => e.prefab.StartsWith("Cards/Divisions/") && e.data[0].Equals(slot));
                Instantiate(r, null, prefab, slot);
            };
            else if (methodName == "RPC_StartGame" && playing.Add(remote)) answer = () => Send(remote, "RPC_SetReady", true);
            else if (methodName == "RPC_SetReady" && view.owner == remote && !(bool)args[0] && playing.Contains(remote)) answer = () => Send(remote, "RPC_SetReady", true);
            else if (methodName == "RPC_AnnounceViewAndInt" && playing.Contains(remote) && AsksFor(remote, view, args)) answer = () =>
                Send(remote, methodName, Notification(view, "ABILITY_CANCELED"), args[1], args[2]);
            if (answer != null) Later(() => { if (room == r && r.players.Contains(remote)) answer(); });
        }

        // A triggered ability of a card of the remote player's division, that asks its player for targets or an answer (as
        // Game's ABILITY_TRIGGERED handler tests): the player who passes cancels it, as GameController's CANCEL does.
        static bool AsksFor(PhotonPlayer remote, PhotonView view, object[] args)
        {
            if ((int)args[0] != Notification(view, "ABILITY_TRIGGERED")) return false;
            dynamic card = PhotonView.Find((int)args[1]).GetComponent(GameType(view, "Card"));
            dynamic ability = card.triggeredAbilities[(int)args[2]];
            return card.owner != null && card.owner.controller.photonView.owner == remote && (ability.numTargets > 0 || ability.optionalResolution);
        }

        static int Notification(PhotonView view, string name) { return (int)Enum.Parse(GameType(view, "Notification"), name); }

        // A type of the game's scripts, from the assembly of the view's NotificationCenter.
        static Type GameType(PhotonView view, string name)
        {
            return view.gameObject.GetComponent("NotificationCenter").GetType().Assembly.GetType(name);
        }

        // The script of the view whose [PunRPC] method that is, if any (its copy on the remote client is the same).
        static UnityEngine.MonoBehaviour Receiver(PhotonView view, string methodName)
        {
            return view.GetComponents<UnityEngine.MonoBehaviour>().FirstOrDefault(mb => RpcMethods(mb.GetType(), methodName).Count > 0);
        }

        internal static void Reset() { playing.Clear(); }
    }
}
