// Stand-in for the NCMB Unity SDK's main-thread dispatch: requests are answered on a later frame of the
// player loop, as the SDK delivers its callbacks. A hidden persistent GameObject pumps the queue in
// Update; it is made on the first request and again after everything was destroyed (a fresh start,
// which also drops the answers still owed to the destroyed game, and sets the server clock's start).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NCMB.Internal
{
	public sealed class NCMBDispatcher : MonoBehaviour
	{
		private struct Pending
		{
			public float m_time;
			public Action m_run;
		}

		private static NCMBDispatcher s_instance;
		private static readonly Queue<Pending> s_queue = new Queue<Pending>();

		internal static void Post(Action run)
		{
			if (s_instance == null) {
				s_queue.Clear();
				NCMBServer.s_start = DateTime.UtcNow - TimeSpan.FromSeconds(Time.realtimeSinceStartup);
				var go = new GameObject("NCMBDispatcher");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<NCMBDispatcher>();
			}
			s_queue.Enqueue(new Pending { m_time = Time.realtimeSinceStartup, m_run = run });
		}

		// 前のフレームまでに出た要求を順に処理する
		private void Update()
		{
			if (s_instance != this)
				return;
			float now = Time.realtimeSinceStartup;
			while (s_queue.Count > 0 && s_queue.Peek().m_time < now) {
				Action run = s_queue.Dequeue().m_run;
				try {
					run();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}
}
