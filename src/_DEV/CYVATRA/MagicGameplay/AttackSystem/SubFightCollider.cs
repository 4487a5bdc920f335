/*
 * Links one extra 2D collider to a FightCollider. When enabled, it finds its Collider2D if none is
 * assigned and registers itself with the associated FightCollider. When disabled, it unregisters.
 */
using UnityEngine;

public class SubFightCollider : MonoBehaviour
{	
	public Collider2D myCollider;

	public FightCollider associatedFightCollider;

	// Start is called before the first frame update
	void Start()
	{
		if (myCollider == null)
		{
			myCollider = GetComponent<Collider2D>();
		}
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (myCollider)
		{
			
		}
	}

	private void OnEnable()
	{
		// Repeated here because OnEnable runs before Start, so the collider must be found before
		// registering.
		if (myCollider == null)
		{
			myCollider = GetComponent<Collider2D>();
		}
		// Registration needs both a collider and an owner; without either, enabling does nothing.
		if (!myCollider || !associatedFightCollider)
			return;
		
		associatedFightCollider.OnEnableSubCollider(this);
	}
	
	private void OnDisable()
	{
		if (!associatedFightCollider)
			return;

		associatedFightCollider.OnDisableSubCollider(this);	
	}
}
