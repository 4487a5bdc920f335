/*
 * Editor-facing asset that holds settings for building weapon assets: target paths, a paths
 * preset, prefabs, flag category and label, and localization terms. The NonSerialized fields hold
 * the current inputs and are not saved with the asset. The creation methods and the buyable-item
 * hook are virtual with empty bodies here, so any work they do comes from an override.
 * ChangeTileName copies the chosen flag's name into giverAndTileName.
 */
using UnityEngine;
using System;
using Magic.Helpers;

public class WeaponCreator : SingletonScriptableObject<WeaponCreator>
{
    public ASG_Group controllerToLinkIn;
	
	[Space]
    public WeaponCreatorPathsPreset weaponPathsPreset;

    [Space]
	public string tilesPath;
	public string weaponGiverPath;
    public GameObject weaponGiverPrefab;
    public string weaponBuyableItemPath;

    public string actionUnlockWeaponPath;


	[NonSerialized][Space]
    public string newWeaponName;
	[NonSerialized]
	public Sprite newWeaponVisual;
	[NonSerialized]
	public Sprite newWeaponVisualInHand;

	[NonSerialized]
	public AttackSetGroup weaponToCopy;
	[NonSerialized]
	public string newCopyWeaponName;

	[NonSerialized]
	public Flag weaponToCreateGiverFrom;

	[NonSerialized]
    public AttackSetGroup asgToCreateGiverFrom;

	[NonSerialized]
	public string giverAndTileName;
	[NonSerialized]
	public Sprite tileVisual;

	[UniqueFlagCategory]
	public string category = "Weapons"; 
	public string flagLabel = "Distance";

    [I2Term]
    public string nameTerm;
    [I2Term]
    public string descriptionTerm;

    public virtual void CreateAssets()
    {
	}

	public virtual void CopyWeapon()
    {

    }

	public virtual void CreateWeaponGiver()
    {

    }

    protected virtual void SetToDoOnTakeOnBuyableItem(BuyableItem createdBuyable)
    {
    }

    private void ChangeTileName()
    {
        // With no flag chosen, the current name is kept.
        if (weaponToCreateGiverFrom != null)
        {
            giverAndTileName = weaponToCreateGiverFrom.name;
        }
    }
}
