/*
 * Lets the player drag this object by touch, using EasyTouch drag events that are subscribed only
 * while the component is enabled. Each handler acts only when the gesture's picked object is this
 * GameObject. Drag start tells the ring or gift controller, chosen by tag, that the object was
 * picked up, and records where it was grabbed. Dragging moves the object while keeping that grab
 * offset, and drag end tells the same controller it was dropped.
 */
using UnityEngine;

public class Drag : MonoBehaviour
{

	private Vector3 deltaPosition;

	/// <summary>
	/// This is added on every drag frame, so the held object sits 1.35 world units higher than
	/// where it was grabbed.
	/// </summary>
	private Vector3 offset = new Vector3(0F, 1.35F, 0F);

	public RingObjectController ringObject;
	public GiftController giftObject;

	void OnEnable()
	{
		// These events live on the EasyTouch type itself, so the handlers must be removed again or
		// they would keep firing after this component is gone.
		EasyTouch.On_Drag += On_Drag;
		EasyTouch.On_DragStart += On_DragStart;
		EasyTouch.On_DragEnd += On_DragEnd;
	}

	void OnDisable()
	{
		UnsubscribeEvent();
	}

	void OnDestroy()
	{
		UnsubscribeEvent();
	}

	void UnsubscribeEvent()
	{
		EasyTouch.On_Drag -= On_Drag;
		EasyTouch.On_DragStart -= On_DragStart;
		EasyTouch.On_DragEnd -= On_DragEnd;
	}

	void On_DragStart(Gesture gesture)
	{
		if(gesture.pickObject == gameObject)
		{
			if(gesture.pickObject.tag ==  "RingObject")
			{
				ringObject.PickUpRingObject();
			}
			else if(gesture.pickObject.tag == "BrushGift" || gesture.pickObject.tag == "HammerGift")
			{
				giftObject.PickUpGiftObject(gesture.pickObject);
			}

			Vector3 position = gesture.GetTouchToWordlPoint(5F, false);
			// Storing the offset from the object's position keeps it from snapping its centre to
			// the finger when a drag starts.
			deltaPosition = position - transform.position;
		}
	}

	void On_Drag(Gesture gesture)
	{
		if(gesture.pickObject == gameObject)
		{
			Vector3 position = gesture.GetTouchToWordlPoint(5F, false);
			transform.position = position - deltaPosition + offset;
		}
	}

	void On_DragEnd(Gesture gesture)
	{
		if(gesture.pickObject ==  gameObject)
		{
			if(gesture.pickObject.tag == "RingObject")
			{
				ringObject.DropRingObject();
			}
			else if(gesture.pickObject.tag == "BrushGift" || gesture.pickObject.tag == "HammerGift")
			{
				giftObject.DropGiftObject(gesture.pickObject);
			}
		}
	}
}
