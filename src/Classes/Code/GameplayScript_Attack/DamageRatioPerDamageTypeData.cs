/// <summary>
/// Game data asset that holds only an array of per-damage-type ratios.
/// </summary>
public class DamageRatioPerDamageTypeData : GameData
{
	public DamageReceiver.DamageRatioPerDamageType[] damageRatioPerDamageTypes;
}
