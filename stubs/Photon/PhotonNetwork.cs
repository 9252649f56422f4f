// Stand-in for Photon PUN classic: PhotonNetwork, the client's face of an in-process game server for this one
// client. The server keeps a lobby and rooms (name, open/visible, max players, custom properties, the properties
// listed in the lobby, players); random join matches an open, visible, not full room whose lobby-listed
// properties equal the expected ones; create makes a room (a generated name for null); leave drops the player
// (an empty room is closed down) and goes back to the master and the lobby. Replies, callbacks and RPCs are
// queued and delivered on a later frame by the hidden PhotonHandler object, in send order. Callbacks reach every
// active MonoBehaviour that has the method (PUN's SendMessage): with the parameter, or without it.
// No other client is on this server: an RPC to Others reaches nobody and a random join finds no one's room.
// The server clock (PhotonNetwork.time) is the engine's clock, Time.realtimeSinceStartup, once connected.
using System;
using System.Collections.Generic;
using System.Reflection;

using ExitGames.Client.Photon;

using UnityEngine;

public static class PhotonNetwork {
	private enum eState {
		Disconnected,
		Connecting,
		ToMaster,
		Master,
		Joining,
		Joined,
		Leaving,
		Disconnecting,
	}

	// client settings (kept; the in-process server has no transport to tune)
	public static float BackgroundTimeout = 60f;
	public static bool autoJoinLobby = true;
	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;
	public static int QuickResends = 0;
	public static int MaxResendsBeforeDisconnect = 5;

	private static eState s_state = eState.Disconnected;
	private static bool s_inLobby = false;
	private static Room s_room = null;
	private static readonly List<Room> s_rooms = new List<Room>();
	private static int s_roomSerial = 0;

	private struct Item {
		public int m_tick;
		public Action m_act;
	}
	private static readonly Queue<Item> s_queue = new Queue<Item>();
	private static int s_tick = 0;
	private static PhotonHandler s_handler = null;
	private static bool s_handlerMade = false;

	//-----

	public static bool inRoom {
		get {
			Sync();
			return s_state == eState.Joined;
		}
	}

	public static Room room {
		get {
			return inRoom ? s_room : null;
		}
	}

	// server time in seconds (millisecond steps); 0 until connected
	public static double time {
		get {
			Sync();
			if( s_state == eState.Disconnected || s_state == eState.Connecting ) {
				return 0d;
			}
			return (uint)( Time.realtimeSinceStartup * 1000f ) / 1000d;
		}
	}

	public static bool ConnectToRegion( CloudRegionCode region, string gameVersion ) {
		return Connect();
	}

	public static bool ConnectToBestCloudServer( string gameVersion ) {
		return Connect();
	}

	private static bool Connect() {
		Sync();
		if( s_state != eState.Disconnected ) {
			Debug.LogWarning( "PhotonNetwork: connect refused, the client is " + s_state );
			return false;
		}
		s_state = eState.Connecting;
		Post( () => {
			if( s_state != eState.Connecting ) {
				return;
			}
			if( Application.internetReachability == NetworkReachability.NotReachable ) {
				s_state = eState.Disconnected;
				Notify( "OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect );
				return;
			}
			s_state = eState.ToMaster;
			OnMaster();
		} );
		return true;
	}

	// on the master server: into the lobby (autoJoinLobby) or just connected
	private static void OnMaster() {
		if( s_state != eState.ToMaster ) {
			return;
		}
		s_state = eState.Master;
		if( autoJoinLobby ) {
			s_inLobby = true;
			Notify( "OnJoinedLobby" );
		}
		else {
			Notify( "OnConnectedToMaster" );
		}
	}

	public static void Disconnect() {
		Sync();
		if( s_state == eState.Disconnected || s_state == eState.Disconnecting ) {
			return;
		}
		s_state = eState.Disconnecting;
		Post( () => {
			if( s_state == eState.Disconnecting ) {
				Drop( null );
			}
		} );
	}

	// the connection ends: out of the room and the lobby, then OnDisconnectedFromPhoton
	private static void Drop( object failCause ) {
		s_state = eState.Disconnected;
		if( s_room != null ) {
			ExitRoom();
			Notify( "OnLeftRoom" );
		}
		if( s_inLobby ) {
			s_inLobby = false;
			Notify( "OnLeftLobby" );
		}
		if( failCause != null ) {
			Notify( "OnConnectionFail", failCause );
		}
		Notify( "OnDisconnectedFromPhoton" );
	}

	public static RoomInfo[] GetRoomList() {
		Sync();
		List<RoomInfo> list = new List<RoomInfo>();
		if( s_inLobby ) {
			foreach( Room r in s_rooms ) {
				if( r.IsVisible ) {
					list.Add( r );
				}
			}
		}
		return list.ToArray();
	}

	public static bool JoinRoom( string roomName ) {
		if( !StartJoin( "JoinRoom" ) ) {
			return false;
		}
		Post( () => {
			if( s_state != eState.Joining ) {
				return;
			}
			Room r = s_rooms.Find( x => x.Name == roomName );
			if( r == null || !r.IsOpen || IsFull( r ) ) {
				s_state = eState.Master;
				Notify( "OnPhotonJoinRoomFailed", (short)( r == null ? 32758 : IsFull( r ) ? 32765 : 32764 ), r == null ? "Game does not exist" : IsFull( r ) ? "Game full" : "Game closed" );
				return;
			}
			EnterRoom( r );
		} );
		return true;
	}

	public static bool JoinRandomRoom( Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers = null ) {
		if( !StartJoin( "JoinRandomRoom" ) ) {
			return false;
		}
		Hashtable expected = ( expectedCustomRoomProperties == null ) ? new Hashtable() : new Hashtable( expectedCustomRoomProperties );
		Post( () => {
			if( s_state != eState.Joining ) {
				return;
			}
			Room r = s_rooms.Find( x => x.IsOpen && x.IsVisible && !IsFull( x ) && ( expectedMaxPlayers == 0 || x.MaxPlayers == expectedMaxPlayers ) && Matches( x, expected ) );
			if( r == null ) {
				s_state = eState.Master;
				Notify( "OnPhotonRandomJoinFailed", (short)32760, "No match found" );
				return;
			}
			EnterRoom( r );
		} );
		return true;
	}

	public static bool CreateRoom( string roomName, RoomOptions roomOptions, TypedLobby typedLobby ) {
		if( !StartJoin( "CreateRoom" ) ) {
			return false;
		}
		RoomOptions o = roomOptions ?? new RoomOptions();
		Post( () => {
			if( s_state != eState.Joining ) {
				return;
			}
			string name = roomName;
			if( string.IsNullOrEmpty( name ) ) {
				do {
					name = "room" + ( ++s_roomSerial ).ToString( "D6" );
				} while( s_rooms.Exists( x => x.Name == name ) );
			}
			if( s_rooms.Exists( x => x.Name == name ) ) {
				s_state = eState.Master;
				Notify( "OnPhotonCreateRoomFailed", (short)32766, "A game with the specified id already exist." );
				return;
			}
			Room r = new Room( name, o );
			s_rooms.Add( r );
			EnterRoom( r, "OnCreatedRoom" );
		} );
		return true;
	}

	public static bool LeaveRoom() {
		Sync();
		if( s_state != eState.Joined ) {
			Debug.LogWarning( "PhotonNetwork.LeaveRoom: not in a room (" + s_state + ")" );
			return false;
		}
		s_state = eState.Leaving;
		Post( () => {
			if( s_state != eState.Leaving ) {
				return;
			}
			ExitRoom();
			s_state = eState.ToMaster;
			Notify( "OnLeftRoom" );
			Post( OnMaster );
		} );
		return true;
	}

	// the commands are queued on the server when they are made: nothing waits for a flush
	public static void SendOutgoingCommands() {
	}

	//----- server

	private static bool StartJoin( string op ) {
		Sync();
		if( s_state != eState.Master ) {
			Debug.LogWarning( "PhotonNetwork." + op + ": the client is not on the master server (" + s_state + ")" );
			return false;
		}
		s_state = eState.Joining;
		return true;
	}

	private static bool IsFull( Room r ) {
		return r.MaxPlayers > 0 && r.PlayerCount >= r.MaxPlayers;
	}

	// matchmaking sees only the properties that the room lists in the lobby
	private static bool Matches( Room r, Hashtable expected ) {
		foreach( KeyValuePair<object, object> kv in expected ) {
			if( Array.IndexOf( r.m_lobbyKeys, kv.Key as string ) < 0 || !object.Equals( r.CustomProperties[ kv.Key ], kv.Value ) ) {
				return false;
			}
		}
		return true;
	}

	private static void EnterRoom( Room r, string firstCallback = null ) {
		r.m_players.Add( new PhotonPlayer( r.m_nextActor++, true ) );
		s_room = r;
		s_inLobby = false;
		s_state = eState.Joined;
		if( firstCallback != null ) {
			Notify( firstCallback );
		}
		Notify( "OnJoinedRoom" );
	}

	// the local player leaves the room; an empty room is closed down (no one else is on this server to be told)
	private static void ExitRoom() {
		s_room.m_players.RemoveAll( p => p.IsLocal );
		if( s_room.PlayerCount == 0 ) {
			s_rooms.Remove( s_room );
		}
		s_room = null;
	}

	internal static void SetRoomProperties( Room r, Hashtable props, Hashtable expected ) {
		Sync();
		if( props == null || s_state != eState.Joined || s_room != r ) {
			Debug.LogWarning( "Room.SetCustomProperties: not in this room" );
			return;
		}
		Hashtable set = new Hashtable( props );
		Hashtable cas = ( expected == null ) ? null : new Hashtable( expected );
		Post( () => {
			if( s_room != r ) {
				return;
			}
			if( cas != null ) {
				foreach( KeyValuePair<object, object> kv in cas ) {
					if( !object.Equals( r.CustomProperties[ kv.Key ], kv.Value ) ) {
						return;
					}
				}
			}
			foreach( KeyValuePair<object, object> kv in set ) {
				if( kv.Value == null ) {
					r.CustomProperties.Remove( kv.Key );
				}
				else {
					r.CustomProperties[ kv.Key ] = kv.Value;
				}
			}
			// every player in the room is told; here that is this client
			Notify( "OnPhotonCustomRoomPropertiesChanged", new Hashtable( set ) );
		} );
	}

	internal static void RPC( PhotonView view, string methodName, PhotonTargets target, object[] parameters ) {
		Sync();
		if( s_state != eState.Joined ) {
			Debug.LogWarning( "PhotonView.RPC \"" + methodName + "\": RPCs can only be sent in rooms (" + s_state + ")" );
			return;
		}
		// the master client is the player with the lowest actor number: alone, that is this client
		bool toSelf = target == PhotonTargets.All || target == PhotonTargets.AllBuffered || target == PhotonTargets.AllViaServer
			|| target == PhotonTargets.AllBufferedViaServer || target == PhotonTargets.MasterClient;
		// Others: the other players of the room; no other client is on this server
		if( !toSelf ) {
			return;
		}
		object[] args = ( parameters == null ) ? new object[ 0 ] : (object[])parameters.Clone();
		Room r = s_room;
		Post( () => {
			if( s_room == r && view != null ) {
				view.Execute( methodName, args );
			}
		} );
	}

	//----- delivery

	// a destroyed handler means that the engine was reset: a fresh server and client
	private static void Sync() {
		if( s_handlerMade && s_handler == null ) {
			s_handlerMade = false;
			s_state = eState.Disconnected;
			s_inLobby = false;
			s_room = null;
			s_rooms.Clear();
			s_roomSerial = 0;
			s_queue.Clear();
		}
	}

	private static void Post( Action act ) {
		if( s_handler == null ) {
			GameObject go = new GameObject( "PhotonMono" );
			go.hideFlags = HideFlags.HideInHierarchy;
			UnityEngine.Object.DontDestroyOnLoad( go );
			s_handler = go.AddComponent<PhotonHandler>();
			s_handlerMade = true;
		}
		s_queue.Enqueue( new Item { m_tick = s_tick, m_act = act } );
	}

	// runs what was queued before this frame's LateUpdate of the handler: never inside the call that queued it
	internal static void Pump() {
		Sync();
		if( s_state != eState.Disconnected && s_state != eState.Disconnecting && s_state != eState.Connecting
			&& Application.internetReachability == NetworkReachability.NotReachable ) {
			Drop( DisconnectCause.DisconnectByClientTimeout );
		}
		while( s_queue.Count > 0 && s_queue.Peek().m_tick < s_tick ) {
			try {
				s_queue.Dequeue().m_act();
			}
			catch( Exception e ) {
				Debug.LogException( e );
			}
		}
	}

	internal static void EndFrame() {
		++s_tick;
	}

	// PUN's SendMonoMessage: one parameter is passed as is, several as object[]
	private static void Notify( string method, params object[] args ) {
		object[] call = ( args.Length == 0 ) ? new object[ 0 ] : new object[] { ( args.Length == 1 ) ? args[ 0 ] : args };
		foreach( MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>() ) {
			if( mb == null ) {
				continue;
			}
			MethodInfo m = FindMessage( mb.GetType(), method, call );
			if( m != null ) {
				Call( m, mb, m.GetParameters().Length == 0 ? null : call );
			}
		}
	}

	private static MethodInfo FindMessage( Type type, string method, object[] call ) {
		for( Type t = type; t != null && t != typeof( MonoBehaviour ); t = t.BaseType ) {
			foreach( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
				if( m.Name == method && ( m.GetParameters().Length == 0 || Fits( m.GetParameters(), call ) ) ) {
					return m;
				}
			}
		}
		return null;
	}

	internal static bool Fits( ParameterInfo[] ps, object[] args ) {
		if( ps.Length != args.Length ) {
			return false;
		}
		for( int i = 0; i < ps.Length; ++i ) {
			Type pt = ps[ i ].ParameterType;
			if( args[ i ] == null ? ( pt.IsValueType && Nullable.GetUnderlyingType( pt ) == null ) : !pt.IsInstanceOfType( args[ i ] ) ) {
				return false;
			}
		}
		return true;
	}

	// as in Unity, an exception in a receiver is logged and the others still run
	internal static void Call( MethodInfo m, object target, object[] args ) {
		try {
			m.Invoke( target, args );
		}
		catch( TargetInvocationException e ) {
			Debug.LogException( e.InnerException ?? e );
		}
	}
}
