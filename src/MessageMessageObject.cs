/*
 * Holds a Message together with its MessageItemScript in one object.
 */
using UnityEngine;

public class MessageMessageObject {
	public Message messageData;
    public MessageItemScript messageObject;
}
