/*
 * Routes notifications to listeners registered per Notification key in a static MultiMap. Announce
 * calls Notify on that key's listeners on this client. The NetAnnounce overloads send the key with
 * a PhotonView ID or an int over RPC; the handlers turn the ID back into a PhotonView and call
 * Announce on each target client. NetAnnounce needs the instance set in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(PhotonView))]
public class NotificationCenter : Photon.MonoBehaviour {

	public static NotificationCenter instance;
	private static MultiMap<Notification, IEventListener> listeners = new MultiMap<Notification, IEventListener>();

	/// <summary>
	/// Replaces the map rather than emptying it, which drops every registration.
	/// </summary>
	public static void Clear()
	{
		listeners = new MultiMap<Notification, IEventListener>();
	}

	void Awake()
	{
		instance = this;
		// Also resets the map, so listeners registered before this component wakes are discarded.
		listeners = new MultiMap<Notification, IEventListener>();
	}

	/// <summary>
	/// Skips the add when the listener is already registered for n, so it is notified at most once
	/// per announcement.
	/// </summary>
	public static void AddListener(IEventListener listener, Notification n)
	{
		List<IEventListener> callbacks = listeners[n];
		foreach (IEventListener callback in callbacks)
		{
			if (callback == listener)
				return;
		}
		
		listeners.Add(n, listener);
	}

	public static void RemoveListener(IEventListener listener, Notification n)
	{
		listeners.Remove(n, listener);
	}

	public static void RemoveListener(IEventListener listener)
	{
		// Removes the listener under every key. The i-- steps back after a removal so the entry
		// shifted into slot i is checked too.
		foreach(Notification n in listeners.Keys)
		{
			List<IEventListener> callbacks = listeners[n];
			for(int i = 0; i < callbacks.Count; i++)
			{
				if(callbacks[i] == listener)
				{
					callbacks.Remove(listener);
					i--;
				}
			}
		}
	}

	public static void Announce(Notification n, object data = null)
	{
		List<IEventListener> callbacks = listeners[n];
		List<IEventListener> copy = new List<IEventListener>(callbacks);
		int count = copy.Count;
		for(int i = 0; i < count; ++i) // Iterate over a copy so listeners can be removed during this loop
		{
			copy[i].Notify(n, data);
		}
	}

	public static void NetAnnounce(Notification n, MonoBehaviour data = null)
	{
		// -1 stands for no object.
		int viewID = -1;
		if(data)
			viewID = data.GetComponent<PhotonView>().viewID;

		instance.photonView.RPC("RPC_AnnounceView", PhotonTargets.All, (int)n, viewID);
	}

	public static void NetAnnounce(Notification n, MonoBehaviour data, PhotonTargets targets)
	{
		int viewID = -1;
		if(data)
			viewID = data.GetComponent<PhotonView>().viewID;

		instance.photonView.RPC("RPC_AnnounceView", targets, (int)n, viewID);
	}

	public static void NetAnnounce(Notification n, GameObject data, PhotonPlayer target)
	{
		int viewID = -1;
		if(data)
			viewID = data.GetComponent<PhotonView>().viewID;
		
		instance.photonView.RPC("RPC_AnnounceView", target, (int)n, viewID);
	}

	public static void NetAnnounce(Notification n, int data, PhotonTargets targets = PhotonTargets.All)
	{
		instance.photonView.RPC("RPC_AnnounceInt", targets, (int)n, data);
	}

	public static void NetAnnounce(Notification n, MonoBehaviour mono, int data, PhotonTargets targets = PhotonTargets.All)
	{
		int viewID = -1;
		if(mono)
			viewID = mono.GetComponent<PhotonView>().viewID;

		instance.photonView.RPC("RPC_AnnounceViewAndInt", targets, (int)n, viewID, data);
	}

	[PunRPC]
	void RPC_AnnounceView(int n, int viewID)
	{
		PhotonView photonView = PhotonView.Find(viewID);
		Announce((Notification)n, photonView);
	}

	[PunRPC]
	void RPC_AnnounceInt(int n, int i)
	{
		Announce((Notification)n, i);
	}

	[PunRPC]
	void RPC_AnnounceViewAndInt(int n, int viewID, int data)
	{
		PhotonView photonView = PhotonView.Find(viewID);
		// Boxes both values into an object array: listeners get the PhotonView at index 0 and the
		// int at index 1.
		Announce((Notification)n, new object[]{photonView, data});
	}

	void OnLeftRoom()
	{
	}

	void OnDestroy()
	{
		instance = null;
	}
}
