/*
 * Numbers the spells with fixed values. Besides spells, it holds None and MOVEMENT. Dampen,
 * Projectile, BloodBolt and HailOfDeath appear in neither Constants.BaseSpells nor DefaultSpells.
 */
namespace Assets.Scripts.Enums
{
    public enum Spell
    {
        None = 0,
        Spell_Teleport = 1,
        Spell_ChaosLeap = 2,
        Spell_Dampen = 3,
        MOVEMENT = 4,
        Spell_Projectile = 5,
        Spell_MagicMissile = 6,
        Spell_AcidCloud = 7,
        Spell_ArmorOfTheSun = 8,
        Spell_CurseOfTheUndead = 9,
        Spell_Demi = 10,
        Spell_DevilsTwins = 11,
        Spell_Oxymora = 12,
        Spell_PetrifyingPrison = 13,
        Spell_SoilSpikes = 14,
        Spell_StoneDemon = 15,
        Spell_BloodBolt = 16,
        Spell_HailOfDeath = 17
    }
}
