/*
 * Network behaviour that lets server code log a message on one chosen client through a TargetRpc.
 * The most recently awakened instance handles every static Invoke call.
 */
using RoR2;
using UnityEngine.Networking;

namespace RiskOfRoutes {
	class MyNetworkComponent : NetworkBehaviour {
		static MyNetworkComponent _instance;

		void Awake() {
			_instance = this;
			Log.Info("T MyNetworkComponesnt spawned on: " + (NetworkServer.active ? "Server" : "Client"));
		}
		public static void Invoke(NetworkUser user, string msg) {
			_instance.TargetLog(user.connectionToClient, msg);
		}
		
		[TargetRpc]
		void TargetLog(NetworkConnection target, string msg) {
			Log.Info(msg);
		}
	}
}
