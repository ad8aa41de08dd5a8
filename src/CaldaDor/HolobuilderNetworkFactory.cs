using UnityEngine;

namespace CaldaDor
{
	// Multi-user mode on headsets: this device hosts the open tour (isHost) or joins a host found by
	// discovery. Keeps which parts run (discovery, server, client); peers and their messages are not part of this code.
	public class HolobuilderNetworkFactory : MonoBehaviour
	{
		public static bool isHost;
		public bool discoveryRunning, serverRunning, clientRunning;

		public static HolobuilderNetworkFactory instance(bool createIfNull)
		{
			return Singleton.instance<HolobuilderNetworkFactory>(createIfNull);
		}

		public void OnEnable()
		{
			discoveryRunning = true;
			serverRunning = isHost;
			clientRunning = !isHost;
		}

		public static void stopDiscovery()
		{
			var n = instance(false);
			if (n != null) n.discoveryRunning = false;
		}

		public static void stopClient()
		{
			var n = instance(false);
			if (n != null) n.clientRunning = false;
		}

		public static void stopServer()
		{
			var n = instance(false);
			if (n != null) n.serverRunning = false;
		}

		public static void deleteInstance()
		{
			instance(false).aEx_destroyGameObject();
		}
	}
}
