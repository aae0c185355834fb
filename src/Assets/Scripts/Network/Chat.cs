/*
 * Runs a room-wide chat. The master client spawns a networked Chat object, which sets the static
 * instance when it is instantiated on each client. SendChat and SystemMsg broadcast RPCs.
 * Receivers put ChatMessage objects in a shared static queue, skipping muted senders, and
 * NextMessage takes them one at a time, returning null when the queue is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatMessage
{
	public string message;
	public Player sender;

	/******************** Constructors ***********************/
	public ChatMessage(string m, Player p)
	{
		// Player text passes through Censor; system messages made with the other constructor are
		// kept as given and have no sender.
		message = Censor.CensorText(m);
		sender = p;
	}

	public ChatMessage(string m)
	{
		message = m;
	}
}

[RequireComponent (typeof(PhotonView))]
public class Chat : Photon.MonoBehaviour {
	/******************** Statics ***********************/
	public static Chat instance;
	/// <summary>
	/// Static, so queued messages outlive the Chat object.
	/// </summary>
	private static Queue<ChatMessage> messages = new Queue<ChatMessage>();

	/******************** Static Members ***********************/
	public static void Initialize()
	{
		if(!PhotonNetwork.isMasterClient)
		{
			Debug.LogError("Major error, non-master client tried to initialize a chat instance!");
			return;
		}

		// Doesn't have to be referenced, always broadcasts RPCs...
		PhotonNetwork.InstantiateSceneObject("Game/Chat", Vector3.zero, Quaternion.identity, 0, null);
	}

	/******************** Photon Networking Overloads ***********************/
	private void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		instance = this;
	}
	
	/******************** General Chat Overloads ***********************/
	public static void SendChat(string message)
	{
		instance.photonView.RPC("ReceiveChat", PhotonTargets.All, message);
	}

	public static void SystemMsg(string message)
	{
		instance.photonView.RPC("ReceiveSystemMsg", PhotonTargets.All, message);
	}

	public static ChatMessage NextMessage()
	{
		if(messages.Count == 0)
			return null;

		return messages.Dequeue();
	}

	[PunRPC]
	void ReceiveChat(string message, PhotonMessageInfo info)
	{
		Player p = Player.PlayerFor(info.sender);
		if(!p.muted)
		{
			messages.Enqueue(new ChatMessage(message, p));
		}
	}
	
	[PunRPC]
	void ReceiveSystemMsg(string message)
	{
		messages.Enqueue(new ChatMessage(message));
	}

	private void OnLeftRoom()
	{
		Destroy (instance.gameObject); // So we needed to Initialize a new room...
	}
}
