/*
 * Character component that spawns FX through FxSpawner at the movement position, names the spawned
 * objects and activates any CharacterFX on them with this character's type and controllers.
 * FXEvent and GroundFXEvent are wired to private handlers in OnEnable, and OnFXEvent or
 * OnGroundFXEvent raise them. Spawned objects can be tracked in instanciatedFx, and DisplayFX
 * moves active ones to pausedFx to hide them and shows them again later. LinkAllDependencies fills
 * the controller references from the root hierarchy.
 */
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

[HelpURL("http://fx-wiki.example/w/page/114830641/FX%20Workflow")]
public class FXEmitter : MagicBehavior
{
	public delegate GameObject FXEventHandler(MagicAsset e);

	public delegate GameObject GroundFXEventHandler(MagicAsset e);

	public List<GameObject> instanciatedFx = new List<GameObject>();

	public List<GameObject> pausedFx = new List<GameObject>();

	public string characterType;

	public ControllerMovement move;

	public ControllerAnimation anim;

	public GroundControllerMovement groundMove;

	public event FXEventHandler FXEvent;

	public event GroundFXEventHandler GroundFXEvent;

	/// <summary>
	/// "Default" is returned when there is no ground movement controller, the same key
	/// CharacterFXManager uses for its default ground type.
	/// </summary>
	public string GroundType => (!(this.groundMove == null)) ? this.groundMove.groundCheck.GetGroundType() : "Default";

	public void OnEnable()
	{
		if (controller == null)
		{
			controller = GetComponent<MagicCustomController>();
		}
		// Unity calls OnEnable on every enable, so the handlers are subscribed here and removed in
		// OnDisable to avoid duplicates.
		this.FXEvent += ActivateCharacterFX;
		this.GroundFXEvent += ActivateGroundFX;
	}

	public void OnDisable()
	{
		this.FXEvent -= ActivateCharacterFX;
		this.GroundFXEvent -= ActivateGroundFX;
		this.instanciatedFx.Clear();
		this.pausedFx.Clear();
	}

	public GameObject OnFXEvent(MagicAsset e)
	{
		// With several subscribers, the multicast delegate returns only the last handler's
		// GameObject.
		return (this.FXEvent != null) ? this.FXEvent(e) : null;
	}

	public GameObject OnGroundFXEvent(MagicAsset e)
	{
		return (this.GroundFXEvent != null) ? this.GroundFXEvent(e) : null;
	}

	private GameObject ActivateCharacterFX(MagicAsset characterEvent)
	{
		if (characterEvent == null)
		{
			return null;
		}
		// The instance name is the controller name, an underscore and the asset's string form.
		return InstantiateFX(characterEvent, controller.Name + "_" + characterEvent);
	}

	private GameObject ActivateGroundFX(MagicAsset groundEvent)
	{
		// Ground FX spawn only for a non-empty character type that the shared manager contains,
		// and those instances get an empty name.
		if (!string.IsNullOrEmpty(this.characterType) && CharacterFXManager.CharacterFXManagerRef.characterTypes.ContainsKey(this.characterType))
		{
			return InstantiateFX(groundEvent, "");
		}
		return null;
	}

	public GameObject InstantiateFX(MagicAsset fxName, string instanceName)
	{
		// Dereferences move, so move must be linked before this overload is used; spawn rotation
		// is identity.
		GameObject gameObject = FxSpawner.SpawnFx(fxName, move.GetPosition(), Quaternion.identity, false, null);
		if (gameObject != null)
		{
			gameObject.name = instanceName;
			CharacterFX component = gameObject.GetComponent<CharacterFX>();
			if (component != null)
			{
				component.Activate(this.characterType, this.move, this.anim, this.groundMove);
			}
		}
		return gameObject;
	}

	public GameObject InstantiateFX(MagicAsset fxName, string instanceName, Vector3 offset)
	{
		// Unlike the other overload, this one falls back to this transform's position when no
		// movement controller is linked.
		GameObject gameObject = FxSpawner.SpawnFx(fxName, ((!(move)) ? transform.position : move.GetPosition()), default(Quaternion), false, null);
		if (gameObject != null)
		{
			gameObject.name = instanceName;
			CharacterFX component = gameObject.GetComponent<CharacterFX>();
			if (component != null)
			{
				// The offset is set before Activate so activation already sees it.
				component.SecondaryOffset = offset;
				component.Activate(this.characterType, this.move, this.anim, this.groundMove);
			}
		}
		return gameObject;
	}

	/// <summary>
	/// Drops destroyed entries, which compare equal to null in Unity, and inactive ones;
	/// decrementing i re-examines the element that shifted into the removed slot.
	/// </summary>
	private void CleanLists()
	{
		for (int i = 0; i < instanciatedFx.Count; i++)
		{
			if (instanciatedFx[i] == null)
			{
				this.instanciatedFx.RemoveAt(i);
				i--;
			}
			else if (!this.instanciatedFx[i].activeSelf)
			{
				this.instanciatedFx.RemoveAt(i);
				i--;
			}
		}
	}

	public void CleanAddFX(GameObject go)
	{
		this.CleanLists();
		this.instanciatedFx.Add(go);
	}

	/// <summary>
	/// Hiding moves active tracked objects into pausedFx and deactivates them. Showing reactivates
	/// the paused ones and clears pausedFx without adding them back to instanciatedFx.
	/// </summary>
	public void DisplayFX(bool display)
	{
		this.CleanLists();
		if (!display)
		{
			for (int i = 0; i < this.instanciatedFx.Count; i++)
			{
				if (this.instanciatedFx[i] != null && this.instanciatedFx[i].activeSelf)
				{
					this.pausedFx.Add(this.instanciatedFx[i]);
					this.instanciatedFx.RemoveAt(i);
					i--;
				}
			}
			for (int j = 0; j < this.pausedFx.Count; j++)
			{
				this.pausedFx[j].SetActive(false);
			}
		}
		else
		{
			for (int k = 0; k < this.pausedFx.Count; k++)
			{
				this.pausedFx[k].SetActive(true);
			}
			this.pausedFx.Clear();
		}
	}

	/// <summary>
	/// Searches the whole hierarchy under the root and only fills references that are still unset.
	/// </summary>
	protected override void LinkAllDependencies()
	{
		if (move == null)
		{
			move = transform.root.GetComponentInChildren<ControllerMovement>();
		}
		if (groundMove == null)
		{
			groundMove = transform.root.GetComponentInChildren<GroundControllerMovement>();
		}
		if (anim == null)
		{
			anim = transform.root.GetComponentInChildren<ControllerAnimation>();
		}
	}
}
