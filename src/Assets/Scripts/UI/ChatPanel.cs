using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class ChatPanel : MonoBehaviour {
	public InputField chatInput;
	public Text chatBox;
	public ScrollRect scrollRect;
	
	void Awake() {
		chatInput.onEndEdit.AddListener(OnEndEdit);
	}

	//  Whenever you turn on this canvas, clear all the text from it
	void OnEnable()
	{
		chatBox.text = string.Empty;
		chatInput.text = string.Empty;
	}

	private void OnEndEdit(string m) {
		// onEndEdit also fires when focus leaves the field, so an empty entry sends nothing.
		if(m == string.Empty)
			return;
		
		// The local player's chat manager
		// is responsible for receiving this message as an event
		Chat.SendChat(m);

		// Clear input for more chatting
		chatInput.text = string.Empty;
	}
	
	void FixedUpdate() {
		ChatMessage m;
		
		// Drains every queued message on each fixed step.
		while( (m = Chat.NextMessage()) != null) {
			if(chatBox.text != string.Empty)
				chatBox.text += "\n";
			
			// A message without a sender is shown as a system message.
			if(m.sender) chatBox.text += "<color=" + m.sender.color.ToHex() + ">" + m.sender.name + ":</color> ";
			else chatBox.text += "SYSTEM: ";
			
			chatBox.text += m.message;
			
			// Refresh the scrollview.
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalNormalizedPosition = 0.0f;
			
			// Raise an event so others can respond
			if(OnNewMessage != null) {
				OnNewMessage(this, m);
			}
		}
		
	}

	#region Chat Event
	public delegate void ChatPanelMessageHandler(ChatPanel chatPanel, ChatMessage m);
	
	public event ChatPanelMessageHandler OnNewMessage;
	#endregion
}
