// Stand-in for Photon PUN classic: Photon.MonoBehaviour (photonView), PhotonView (RPC) and the hidden
// handler object whose Update pumps the in-process server's replies and messages (see PhotonNetwork.cs).
using System;
using System.Reflection;

using UnityEngine;

namespace Photon {
	public class MonoBehaviour : UnityEngine.MonoBehaviour {
		private PhotonView m_view = null;

		// the PhotonView on this GameObject
		public PhotonView photonView {
			get {
				if( m_view == null ) {
					m_view = GetComponent<PhotonView>();
				}
				return m_view;
			}
		}
	}
}

public class PhotonView : MonoBehaviour {
	// sends an RPC through the server; each receiver runs it on a later frame, in send order
	public void RPC( string methodName, PhotonTargets target, params object[] parameters ) {
		PhotonNetwork.RPC( this, methodName, target, parameters );
	}

	// runs a received RPC: every [PunRPC] method of that name on this GameObject's components whose parameters fit
	internal void Execute( string methodName, object[] args ) {
		bool found = false;
		foreach( MonoBehaviour mb in GetComponents<MonoBehaviour>() ) {
			if( mb == null ) {
				continue;
			}
			for( Type t = mb.GetType(); t != null && t != typeof( MonoBehaviour ); t = t.BaseType ) {
				foreach( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) ) {
					if( m.Name != methodName || !m.IsDefined( typeof( PunRPC ), true ) || !PhotonNetwork.Fits( m.GetParameters(), args ) ) {
						continue;
					}
					found = true;
					PhotonNetwork.Call( m, mb, args );
				}
			}
		}
		if( !found ) {
			Debug.LogError( "PhotonView on '" + name + "' has no method \"" + methodName + "\" marked with [PunRPC] that takes " + args.Length + " argument(s)." );
		}
	}
}

// The hidden DontDestroyOnLoad object of the stand-in: delivers what the server has queued
internal class PhotonHandler : MonoBehaviour {
	private void Update() {
		PhotonNetwork.Pump();
	}

	private void LateUpdate() {
		PhotonNetwork.EndFrame();
	}
}
