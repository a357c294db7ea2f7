/*
 * Defines what every game platform provides: identity and friend properties, readiness and sign-in
 * checks, input-controller creation, haptics, system-menu handling and rating updates. Subclasses
 * override whatever their hardware or store supplies. Haptics, entitlement, friend and home-button
 * hooks do nothing by default, so a platform without them still works. The content getters return
 * the Constants tables by default, so a platform can narrow or widen the masks, outfits, wands,
 * spells, arenas and languages it offers by overriding them.
 */
namespace Assets.Scripts.Platform
{
    using System.Collections.Generic;
    using System.Linq;
    using Assets.Scripts.Enums;
    using Assets.Scripts.Interfaces;
    using Assets.Scripts.Vanity;
    using Assets.Scripts.WandsInput.Haptics;
    using ExitGames.Client.Photon;
    using UnityEngine;

    public abstract class Platform : MonoBehaviour, IPlatform
    {
        public virtual string AccountID { get; set; }
        public virtual string EncryptionID { get; set; }
        public virtual ulong UserUniqueID { get; set; }
        public virtual List<string> FriendNamesList { get; set; }
        public virtual bool IsFriendsUpdated { get; set; }
        public abstract bool HasInitialized { get; }
        public abstract bool AllowsPositionTracking { get; }
        public abstract PlatformType Type { get; }
        public abstract LaunchType LaunchType { get; }
        public abstract CloudRegionCode[] AvailableRegions { get; }
        public abstract string SignInErrorMessage { get; }

        /// <summary>
        /// Empty by default, so callers can trigger haptics on any platform; platforms with
        /// vibrating controllers override this and CancelHaptics.
        /// </summary>
        public virtual void TriggerHaptics(HapticsData hapticsData, bool overrideCurrent = true)
        {
            
        }

        public virtual void CancelHaptics()
        {

        }

        public abstract void InitializeCore();
        public abstract void UpdateRating(int newRating);

        public abstract void OnSystemMenuPress(bool inWorkshop, bool applicationPaused);
        public virtual void GetLoggedInFriends() { }
        public virtual void OnHomeButtonHold() { }

        /// <summary>
        /// Reports whether a signed-in user can be obtained; an override may also record the
        /// account as a side effect, as VivePlatform does.
        /// </summary>
        public abstract bool CanGetLoggedInUser(bool forcePush = false);

        /// <returns>The input controller.</returns>
        public abstract IPlatformInput CreateInputController();

        /// <summary>
        /// Empty here; a platform that gates play on a store licence overrides it to decide who may
        /// play.
        /// </summary>
        public virtual void CheckEntitlement()
        {
        }

        public virtual Dictionary<MaskType, VanityObject> GetMaskObjects()
        {
            return Constants.MaskObjects;
        }

        public virtual Dictionary<OutfitType, VanityObject> GetOutfitObjects()
        {
            return Constants.OutfitObjects;
        }

        public virtual Dictionary<WandType, VanityObject> GetWandObjects()
        {
            return Constants.WandObjects;
        }

        public virtual Dictionary<MaskMeshType, List<MaskType>> GetBaseMasks()
        {
            return Constants.BaseMasks;
        }

        /// <summary>
        /// Builds a new dictionary from base and special masks; ToDictionary throws
        /// ArgumentException if a mesh type is a key in both tables, so each key must live in only
        /// one of them.
        /// </summary>
        public virtual Dictionary<MaskMeshType, List<MaskType>> GetAllMasks()
        {
            return Constants.BaseMasks.Concat(Constants.SpecialMasks).ToDictionary(x => x.Key, x => x.Value);
        }

        public virtual Dictionary<CharacterType, List<OutfitType>> GetBaseOutfits()
        {
            return Constants.BaseOutfits;
        }

        /// <summary>
        /// Merges outfits the same way as GetAllMasks: a character type that appears in both base
        /// and special outfits makes ToDictionary throw.
        /// </summary>
        public virtual Dictionary<CharacterType, List<OutfitType>> GetAllOutfits()
        {
            return Constants.BaseOutfits.Concat(Constants.SpecialOutfits).ToDictionary(x => x.Key, x => x.Value);
        }

        public virtual List<WandType> GetBaseWands()
        {
            return Constants.BaseWands;
        }

        public virtual List<Spell> GetBaseSpells()
        {
            return Constants.BaseSpells;
        }

        public virtual List<Arena> GetPlayableLevels()
        {
            return Constants.BaseLevels;
        }

        public virtual List<Language> GetAvailableLanguages()
        {
            return Constants.BaseLanguages;
        }
    }
}
