/*
 * Passes 2D trigger and collision enter events on to the assigned delegates. Contacts with objects
 * tagged OneWay are dropped unless reactToOneWay is set. When onlyTag is set, only contacts whose
 * collider has desiredTag are passed on.
 */
using UnityEngine;
using System;

//component used to forward trigger/collison enter events

public class TriggerListener : MonoBehaviour
{
	public Action<Collider2D> OnTriggerEnter = null;
    public Action<Collision2D> OnCollisionEnter = null;

    public bool reactToOneWay = false;
    public bool onlyTag = false;
    public string desiredTag;

    public Collider2D myCol = null;

    public void Start()
    {
		myCol = GetComponent<Collider2D>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Nothing is done when no handler is assigned.
        if (OnTriggerEnter != null && (reactToOneWay || !collision.gameObject.CompareTag("OneWay")))
        {
            if (!onlyTag || collision.CompareTag(desiredTag))
                OnTriggerEnter(collision);
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (OnCollisionEnter != null && (reactToOneWay || !collision.gameObject.CompareTag("OneWay")))
        {
            // The tag is checked on the other object's collider, not on the rigidbody's object.
            if (!onlyTag || collision.collider.CompareTag(desiredTag))
                OnCollisionEnter(collision);
        }
    }
}
