/*
 * Calls the named method, with a string, on a scene object found by its name.
 */
using UnityEngine;

namespace UcWebView {
public class UnitySendMessageDispatcher {

	public UnitySendMessageDispatcher() {}

	public static void Dispatch(string name, string method, string message){
		GameObject myReceiver = GameObject.Find(name);
		if(myReceiver!=null) myReceiver.SendMessage(method, message);
	}
}
}
