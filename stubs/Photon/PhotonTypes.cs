// Stand-in for Photon PUN classic: the plain types that the game names (targets, regions, causes, [PunRPC],
// players, rooms, room options, lobby, ExitGames Hashtable). The PUN enums and interfaces that already stand in
// src/External/Photon/ (MatchmakingMode, LobbyType, ReceiverGroup …) are used from there, not defined here.
using System;
using System.Collections.Generic;

using ExitGames.Client.Photon;

namespace ExitGames.Client.Photon {
	// Photon's Hashtable: a dictionary whose indexer answers null for a missing key
	public class Hashtable : Dictionary<object, object> {
		public Hashtable() { }
		public Hashtable( IDictionary<object, object> d ) : base( d ) { }

		public new object this[ object key ] {
			get {
				object v;
				return TryGetValue( key, out v ) ? v : null;
			}
			set {
				base[ key ] = value;
			}
		}
	}
}

// Who receives an RPC
public enum PhotonTargets {
	All,
	Others,
	MasterClient,
	AllBuffered,
	AllViaServer,
	AllBufferedViaServer,
}

// Photon Cloud regions (the game connects to jp; none means "best region")
public enum CloudRegionCode {
	jp = 3,
	none = 4,
}

// Why a connection failed or ended (values are Photon's status codes)
public enum DisconnectCause {
	DisconnectByClientTimeout = 1040,
	ExceptionOnConnect = 1023,
}

// Marks a method that PhotonView.RPC may call
[AttributeUsage( AttributeTargets.Method )]
public class PunRPC : Attribute {
}

// A player in a room (an actor)
public class PhotonPlayer {
	public readonly int ID;
	public readonly bool IsLocal;

	internal PhotonPlayer( int id, bool isLocal ) {
		ID = id;
		IsLocal = isLocal;
	}

	public override string ToString() {
		return "#" + ID.ToString( "00" ) + ( IsLocal ? " (local)" : "" );
	}
}

// A room as the server lists it
public class RoomInfo {
	protected string m_name;
	protected bool m_open = true;
	protected bool m_visible = true;
	protected byte m_maxPlayers;
	protected Hashtable m_props = new Hashtable();
	internal string[] m_lobbyKeys = new string[ 0 ];
	internal List<PhotonPlayer> m_players = new List<PhotonPlayer>();

	public string Name { get { return m_name; } }
	public bool IsOpen { get { return m_open; } }
	public bool IsVisible { get { return m_visible; } }
	public byte MaxPlayers { get { return m_maxPlayers; } }
	public int PlayerCount { get { return m_players.Count; } }
	public Hashtable CustomProperties { get { return m_props; } }

	public override string ToString() {
		return "Room '" + m_name + "' " + ( m_visible ? "visible" : "hidden" ) + "," + ( m_open ? "open" : "closed" ) + " " + PlayerCount + "/" + m_maxPlayers;
	}
}

// The room the client is in
public class Room : RoomInfo {
	internal int m_nextActor = 1;

	internal Room( string name, RoomOptions o ) {
		m_name = name;
		m_open = o.IsOpen;
		m_visible = o.IsVisible;
		m_maxPlayers = o.MaxPlayers;
		if( o.CustomRoomProperties != null ) {
			m_props = new Hashtable( o.CustomRoomProperties );
		}
		if( o.CustomRoomPropertiesForLobby != null ) {
			m_lobbyKeys = (string[])o.CustomRoomPropertiesForLobby.Clone();
		}
	}

	public new bool IsOpen { get { return m_open; } set { m_open = value; } }
	public new bool IsVisible { get { return m_visible; } set { m_visible = value; } }

	// the change reaches the server and comes back as OnPhotonCustomRoomPropertiesChanged on a later frame;
	// with expectedValues the server applies it only when the room's values equal them
	public void SetCustomProperties( Hashtable propertiesToSet, Hashtable expectedValues = null, bool webForward = false ) {
		// webForward is ignored here; in PUN it also forwards the change to the room's webhooks.
		PhotonNetwork.SetRoomProperties( this, propertiesToSet, expectedValues );
	}
}

public class RoomOptions {
	public bool IsVisible = true;
	public bool IsOpen = true;
	public byte MaxPlayers;
	public Hashtable CustomRoomProperties;
	public string[] CustomRoomPropertiesForLobby;
}

public class TypedLobby {
}

// Named by IPunObservable (src/External/Photon); nothing in the game serializes views
public struct PhotonMessageInfo {
}

/// <summary>
/// Empty here, unlike PUN's PhotonStream, which carries the values a view writes and reads when it
/// is serialized.
/// </summary>
public class PhotonStream {
}
