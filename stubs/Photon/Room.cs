// Stand-in for Photon PUN classic's players, rooms, room options and lobby, and ExitGames' Hashtable.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public string name = "";

    internal PhotonPlayer(string name) { this.name = name; }

    public int ID { get; internal set; } = -1;
    public bool isMasterClient { get { return this == PhotonNetwork.MasterPlayer; } }
    public Hashtable customProperties { get; } = new Hashtable();

    public void SetCustomProperties(Hashtable props) { customProperties.Merge(props); }

    public override string ToString() { return "#" + ID.ToString("00") + " '" + name + "'"; }
}

public class RoomOptions
{
    public bool isOpen = true;
    public bool isVisible = true;
    public int maxPlayers;
    public string[] customRoomPropertiesForLobby;
}

public class TypedLobby
{
    public override string ToString() { return "lobby ''[Default]"; }
}

public class RoomInfo
{
    public string name { get; internal set; }
    public int playerCount { get; internal set; }
    public int maxPlayers { get; internal set; }
    public bool open { get; internal set; }
    public bool visible { get; internal set; }
    public Hashtable customProperties { get; internal set; } = new Hashtable();
}

// The joined room is the server's own record of it: there is no other client to keep in step.
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal PhotonPlayer master;
    internal string[] lobbyProps;
    // The instantiations the server keeps for players who join later (remote clients' only: see PhotonNetwork.StandIn).
    internal readonly List<(string prefab, PhotonPlayer owner, object[] data)> cache = new List<(string, PhotonPlayer, object[])>();
    int lastActor;

    internal Room(string name, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        this.name = name;
        base.maxPlayers = options.maxPlayers;
        base.open = options.isOpen;
        base.visible = options.isVisible;
        lobbyProps = options.customRoomPropertiesForLobby ?? new string[0];
    }

    public new int maxPlayers { get { return base.maxPlayers; } set { base.maxPlayers = value; } }
    public new bool open { get { return base.open; } set { base.open = value; } }
    public new bool visible { get { return base.visible; } set { base.visible = value; } }

    /// <summary>
    /// Unlike PUN, whose Room.SetCustomProperties also sends the change to the server for the other
    /// clients, this stub only merges the change into this Room object.
    /// </summary>
    public void SetCustomProperties(Hashtable props) { customProperties.Merge(props); }

    internal bool IsFull { get { return maxPlayers > 0 && playerCount >= maxPlayers; } }

    internal void Add(PhotonPlayer p)
    {
        // Unlike PUN, where the server gives each joining player its actor number, this stub's
        // room numbers players itself. The count goes up from 1 and is never reused, so a player
        // who rejoins gets a new ID.
        p.ID = ++lastActor;
        players.Add(p);
        playerCount = players.Count;
        if (master == null) master = p;
    }

    internal void Remove(PhotonPlayer p)
    {
        players.Remove(p);
        playerCount = players.Count;
        if (master == p) master = players.OrderBy(x => x.ID).FirstOrDefault();
    }

    // What the lobby lists: only the properties named for the lobby.
    internal RoomInfo Listing()
    {
        var props = new Hashtable();
        foreach (var p in customProperties) if (lobbyProps.Contains(p.Key as string)) props[p.Key] = p.Value;
        return new RoomInfo { name = name, playerCount = playerCount, maxPlayers = maxPlayers, open = open, visible = visible, customProperties = props };
    }
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { TryGetValue(key, out object value); return value; }
            set { base[key] = value; }
        }

        // Photon's property update: a null value removes the key.
        internal void Merge(Hashtable props)
        {
            if (props == null) return;
            foreach (var p in props)
            {
                if (p.Value == null) Remove(p.Key);
                else base[p.Key] = PhotonNetwork.Pack(p.Value);
            }
        }
    }
}
