/*
 * Runs the workshop wardrobe, where the player browses characters and outfits, mask meshes and
 * mask skins, and wands on display dummies, then writes owned choices back to
 * `GameControl.Instance.Player`. `Start` instantiates one dummy per prefab, and `Enable` builds
 * the browsable lists and dictionaries, which stay null until it runs. `Enable` then calls
 * `SetActive(Wardrobe, true)` to reload the current selections from the player. The scroll methods
 * step through those lists with wrap-around and hand the choice to the `Set*`/`Switch*` pair,
 * which changes the dummy and sends item details through `UpdateInfo`. The save methods copy the
 * current selections to the player, but only for items the player owns.
 */
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using I2.Loc;

using UnityEngine;

using Assets.Scripts.Enums;
using Assets.Scripts.GameModes;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.Player;
using Assets.Scripts.UI.LootCache;
using Assets.Scripts.UI.Vanity;
using Assets.Scripts.Utils;
using Assets.Scripts.Vanity;

namespace Assets.Scripts.UI.Workshop
{
    public class UI_Vanity : MonoBehaviour
    {
        #region Inspector Variables

        /// <summary>
        /// Root that `TweenMove` and `TweenScale` move and scale; it must have a child named
        /// "Base", under which every dummy is instantiated.
        /// </summary>
        [SerializeField]
        private GameObject m_characterBase;
        [SerializeField]
        private VanityRoller m_vanityRoller;
        [SerializeField]
        private LootCacheUiHandler m_lootCache;
        [SerializeField]
        private EquipHandler m_outfitEquipper;
        [SerializeField]
        private EquipHandler m_maskEquipper;
        [SerializeField]
        private EquipHandler m_wandEquipper;
        [SerializeField]
        private LocalizationParamsManager m_cacheCountParamsManager;
        [SerializeField]
        private Localize m_cacheButtonTooltip;
        /// <summary>
        /// Index 0 is shown only while the selection is `Character`; index 1 is shown for every
        /// other selection.
        /// </summary>
        [SerializeField]
        private InteractableButton[] m_vanityBtns;
        /// <summary>
        /// `UnlockRotation` clears `InteractionLocked` on each of these buttons.
        /// </summary>
        [SerializeField]
        private InteractableButton[] m_vanityRotationBtns;

        #endregion

        #region Private Variables

        /// <summary>
        /// One instantiated dummy per `CharacterType`, filled in `Start`, so `SwitchCharacter` can
        /// look up any character once `Start` has run.
        /// </summary>
        private Dictionary<CharacterType, DisplayDummy> m_characters = new Dictionary<CharacterType, DisplayDummy>();

        private DisplayDummy m_currentDisplayDummy;

        /// <summary>
        /// Passed by ref to the dummy's outfit methods, so the dummy may replace it with a
        /// different outfit; the same holds for `m_currentMask`.
        /// </summary>
        private OutfitType m_currentOutfit;

        private MaskType m_currentMask;

        private Dictionary<OutfitType, VanityObject> m_outfitObjects;

        private Dictionary<MaskType, VanityObject> m_maskObjects;

        private Dictionary<WandType, VanityObject> m_wandObjects;

        /// <summary>
        /// Null until `Enable` runs; holds base characters first, then any special characters the
        /// player has unlocked, which sets the scroll order.
        /// </summary>
        private List<CharacterType> m_availableCharacters;

        private List<MaskMeshType> m_availableMasks;

        /// <summary>
        /// While true, `RotateVanitySelection` does nothing.
        /// </summary>
        private bool m_rotationLocked;

        #endregion

        #region Member Access and Properties
        /// <summary>
        /// Last valid index, not a count: with 4 available characters this is 3, the value the
        /// scroll wraps to.
        /// </summary>
        private int MaxCharacters
        {
            get
            {
                return m_availableCharacters.Count - 1;
            }
        }

        private int MaxMasks
        {
            get
            {
                return m_availableMasks.Count - 1;
            }
        }

        /// <summary>
        /// Counts the platform's base wands, while `ScrollWand` indexes the keys of
        /// `m_wandObjects`, so the two collections must have the same size.
        /// </summary>
        private int MaxWands
        {
            get
            {
                return GameControl.Instance.Platform.GetBaseWands().Count - 1;
            }
        }

        public Dictionary<OutfitType, VanityObject> OutfitObjects
        {
            get { return m_outfitObjects; }
        }

        public Dictionary<MaskType, VanityObject> MaskObjects
        {
            get { return m_maskObjects; }
        }

        public OutfitType CurrentOutfit
        {
            get { return m_currentOutfit; }
        }

        public MaskType CurrentMask
        {
            get { return m_currentMask; }
        }

        public CharacterType CurrentCharacter { get; private set; }

        public MaskMeshType CurrentMaskMesh { get; private set; }

        public WandType CurrentWand { get; private set; }

        /// <summary>
        /// Last type passed to `SetButtonActive(MirusMenuType)`; `RotateVanitySelection(bool)`
        /// reads it to choose Box or List.
        /// </summary>
        public MirusMenuType ActiveSelection { get; private set; }
        #endregion

        #region Monobehaviour Functions

        /// <summary>
        /// The dummies are created before the roller is initialized, and `SwitchCharacter` depends
        /// on them existing.
        /// </summary>
        private void Start()
        {
            FetchCharacterObjects();
            m_vanityRoller.Initialize();
        }

        #endregion

        #region Public Access

        public void Enable()
        {
            m_vanityRoller.Enable();

            #region Characters

            // `Keys.ToList()` makes a separate list, so the unlockables added next do not change
            // the platform's base set.
            m_availableCharacters = GameControl.Instance.Platform.GetBaseOutfits().Keys.ToList();
            FilterCharacterUnlockables();

            #endregion

            #region Outfits

            m_outfitObjects = new Dictionary<OutfitType, VanityObject>();
            Dictionary<OutfitType, VanityObject> outfits = GameControl.Instance.Platform.GetOutfitObjects();
            foreach (var outfit in outfits)
            {
                // Outfits with a negative cost are listed only when the player owns them; every
                // outfit with a cost of zero or more is listed.
                if (outfit.Value.Cost >= 0 || GameControl.Instance.Player.OwnsOutfit(outfit.Key))
                    m_outfitObjects.Add(outfit.Key, outfit.Value);
            }

            #endregion

            #region Masks

            m_availableMasks = GameControl.Instance.Platform.GetBaseMasks().Keys.ToList();
            FilterMaskUnlockables();

            m_maskObjects = new Dictionary<MaskType, VanityObject>();
            Dictionary<MaskType, VanityObject> masks = GameControl.Instance.Platform.GetMaskObjects();
            foreach (var mask in masks)
            {
                if (mask.Value.Cost >= 0 || GameControl.Instance.Player.OwnsMask(mask.Key))
                    m_maskObjects.Add(mask.Key, mask.Value);
            }

            #endregion

            #region Wands

            // Copies the platform dictionary, so `m_wandObjects` is a separate collection; wands
            // are not filtered by ownership.
            m_wandObjects = new Dictionary<WandType, VanityObject>
                (GameControl.Instance.Platform.GetWandObjects());

            #endregion

            SetActive(MirusMenuType.Wardrobe, true);

            // Opens on the cache box when the player has at least one loot cache, and on the list
            // otherwise.
            m_vanityRoller.SetSelectedType(GameControl.Instance.Player.Data.LootCaches.Count > 0 ? MirusMenuType.Box : MirusMenuType.List);
            RotateVanitySelection(m_vanityRoller.CurrentType, true);
            SetButtonActive(m_vanityRoller.CurrentType);
            ScaleCharacter(MirusMenuType.Wardrobe);
        }

        /// <summary>
        /// When enabled, sets the label's CACHE_COUNT parameter to the cache count (3 caches gives
        /// "3") and shows the label; otherwise it only hides the label. The tooltip term is cleared
        /// when caches exist and set to the no-caches term when they don't.
        /// </summary>
        private void UpdateCacheCount(bool setEnabled)
        {
            if (m_cacheCountParamsManager != null)
            {
                if (setEnabled)
                {
                    var cacheCount = GameControl.Instance.Player.Data.LootCaches.Count;
                    m_cacheCountParamsManager.SetParameterValue("CACHE_COUNT", cacheCount.ToString(), true);
                }
                m_cacheCountParamsManager.gameObject.SetActive(setEnabled);
            }

            if (m_cacheButtonTooltip != null)
            {
                m_cacheButtonTooltip.SetTerm(GameControl.Instance.Player.HasLootCaches() ? null : "Workshop/Mirus/NoLootCaches");
            }
        }

        /// <summary>
        /// Adds each special character at most once, and only when the player owns at least one of
        /// its listed outfits.
        /// </summary>
        private void FilterCharacterUnlockables()
        {
            foreach (KeyValuePair<CharacterType, List<OutfitType>> unlockableCharacter in Constants.SpecialOutfits)
            {
                foreach (OutfitType unlockableOutfit in unlockableCharacter.Value)
                {
                    // Stops duplicates: the character may already be in the base list or may have
                    // been added by an earlier outfit.
                    if (m_availableCharacters.Contains(unlockableCharacter.Key))
                        continue;

                    if (GameControl.Instance.Player.OwnsOutfit(unlockableOutfit)) 
                        m_availableCharacters.Add(unlockableCharacter.Key);
                }
            }
        }

        /// <summary>
        /// Same rule for mask meshes: a special mesh is added once if the player owns any of its
        /// listed mask skins.
        /// </summary>
        private void FilterMaskUnlockables()
        {
            foreach (KeyValuePair<MaskMeshType, List<MaskType>> unlockableMask in Constants.SpecialMasks)
            {
                foreach (MaskType unlockableMaskType in unlockableMask.Value)
                {
                    if (m_availableMasks.Contains(unlockableMask.Key))
                        continue;

                    if (GameControl.Instance.Player.OwnsMask(unlockableMaskType)) 
                        m_availableMasks.Add(unlockableMask.Key);
                }
            }
        }

        /// <summary>
        /// `Close` is not `Character`, so this shows button index 1 and records `Close` as
        /// `ActiveSelection`.
        /// </summary>
        public void Disable()
        {
            SetButtonActive(MirusMenuType.Close);

            if (m_vanityRoller != null)
                m_vanityRoller.gameObject.SetActive(false);

            if (m_lootCache != null)
                m_lootCache.gameObject.SetActive(false);
        }

        /// <summary>
        /// With `resetSelection`, the current selections are reloaded from the player, and any item
        /// the player does not own is first replaced on the player with a default (`Weyman_1`,
        /// `Frenzied_1` or `Classic`). The view then changes to match `type`; `Close` and any
        /// unlisted type only update the buttons.
        /// </summary>
        public void SetActive(MirusMenuType type, bool resetSelection)
        {
            // Returns early when there is no game control or player, because the reset and the
            // views below read the player.
            if (GameControl.Instance == null || GameControl.Instance.Player == null)
                return;

            if (resetSelection)
            {
                // The outfit check also resets the character, so the character and outfit always
                // belong together.
                if (!GameControl.Instance.Player.OwnsOutfit(GameControl.Instance.Player.Outfit))
                {
                    GameControl.Instance.Player.Character = CharacterType.Weyman;
                    GameControl.Instance.Player.Outfit = OutfitType.Weyman_1;
                }

                CurrentCharacter = GameControl.Instance.Player.Character;
                m_currentOutfit = GameControl.Instance.Player.Outfit;

                if (!GameControl.Instance.Player.OwnsMask(GameControl.Instance.Player.Mask))
                {
                    GameControl.Instance.Player.MaskMesh = MaskMeshType.Frenzied;
                    GameControl.Instance.Player.Mask = MaskType.Frenzied_1;
                }

                CurrentMaskMesh = GameControl.Instance.Player.MaskMesh;
                m_currentMask = GameControl.Instance.Player.Mask;

                if (!GameControl.Instance.Player.OwnsWand(GameControl.Instance.Player.Wand))
                {
                    GameControl.Instance.Player.Wand = WandType.Classic;
                }
                CurrentWand = GameControl.Instance.Player.Wand;
            }

            SetButtonActive(type);

            switch (type)
            {
                case MirusMenuType.Wardrobe:
                    EnableCharacter();
                    DisableWandObject();
                    SetCharacter(CurrentCharacter);

                    // Without caches, the cache object is hidden with the hollow version allowed.
                    if (GameControl.Instance.Player.HasLootCaches())
                        EnableCacheObject();
                    else
                        DisableCacheObject(true);

                    break;
                case MirusMenuType.Character:
                case MirusMenuType.CharacterOutfit:
                    EnableCharacter();
                    DisableWandObject();
                    DisableCacheObject(false);
                    SetCharacter(CurrentCharacter);
                    break;
                case MirusMenuType.CharacterMask:
                    EnableCharacter();
                    DisableWandObject();
                    DisableCacheObject(false);
                    SetMask(CurrentMaskMesh);
                    break;
                // Wand view: the character and cache are hidden, and only the wand is shown.
                case MirusMenuType.CharacterWand:
                    DisableCharacter();
                    DisableCacheObject(false);
                    EnableWandObject();
                    SetWand(CurrentWand);
                    break;
            }
        }

        #region Fetching Objects

        /// <summary>
        /// Instantiates each prefab under Resources/"Dummies" as a child of "Base".
        /// </summary>
        private void FetchCharacterObjects()
        {
            DisplayDummy[] dummies = Resources.LoadAll<DisplayDummy>("Dummies");
            Transform characterBase = m_characterBase.transform.Find("Base").transform;
            foreach(var dummy in dummies)
            {
                var newDummy = GameObject.Instantiate<DisplayDummy>(dummy, characterBase);
                // Throws if two prefabs share a `CharacterType`, since `Dictionary.Add` rejects
                // duplicate keys.
                m_characters.Add(newDummy.CharacterType, newDummy);
            }
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Re-applies the buttons for the stored `ActiveSelection`.
        /// </summary>
        public void SetButtonActive()
        {
            SetButtonActive(ActiveSelection);
        }

        public void SetButtonActive(MirusMenuType type)
        {
            if (m_vanityBtns == null)
                return;

            //Set the active selection type to match the button sent in
            ActiveSelection = type;

            //If the sent in button type is character, set the char button to active and hide the wand scroll button
            //If the sent in button is not character, set the wand button to active and hide the character button
            SetButtonActive(type == MirusMenuType.Character ? 0 : 1);
        }

        private void SetButtonActive(int activeIndex)
        {
            if (m_vanityBtns == null || m_vanityBtns.Length == 0)
                return;

            //Iterate the array of either character / wand scroll buttons
            for (int i = 0; i < m_vanityBtns.Length; i++)
            {
                //If the button array index matches the selected index active the specific button, else disable it
                m_vanityBtns[i].gameObject.SetActive(i == activeIndex);
            }
        }
        #endregion

        #region Vanity Selection Rotation

        /// <summary>
        /// The new type depends only on the current `ActiveSelection`: Box becomes List and
        /// anything else becomes Box, so both arrows flip between the two.
        /// </summary>
        public void RotateVanitySelection(bool rightArrow)
        {
            MirusMenuType type = ActiveSelection == MirusMenuType.Box ? MirusMenuType.List : MirusMenuType.Box;
            RotateVanitySelection(type, rightArrow);
            SetButtonActive(type);
        }

        /// <summary>
        /// Colliders are all turned off first, then only the collider for the chosen view is turned
        /// back on. For types other than Box, Character and List, all colliders stay off.
        /// </summary>
        public void RotateVanitySelection(MirusMenuType type, bool rightArrow)
        {
            if (m_vanityRoller == null)
                return;

            if (m_rotationLocked)
                return;

            m_vanityRoller.DisableColliders();
            m_vanityRoller.SetSelectedType(type);

            UpdateCacheCount(type == MirusMenuType.Box);

            if (type == MirusMenuType.Box)
            {
                m_vanityRoller.HideCharacter();
                m_vanityRoller.ShowCacheObject();
                m_vanityRoller.EnableCacheCollider();
            }
            else if (type == MirusMenuType.Character || type == MirusMenuType.List)
            {
                // The hollow cache object is allowed only on the List view when the player has no
                // caches.
                DisableCacheObject(type == MirusMenuType.List && !GameControl.Instance.Player.HasLootCaches());
                EnableCharacter();
                m_vanityRoller.EnableCharacterCollider();
            }
        }
        
        private void LockRotation()
        {
            m_rotationLocked = true;
        }

        /// <summary>
        /// Clears the flag and re-enables the rotation buttons together, so they cannot stay locked
        /// after rotation is allowed again.
        /// </summary>
        private void UnlockRotation()
        {
            m_rotationLocked = false;
            foreach (InteractableButton btn in m_vanityRotationBtns)
                btn.InteractionLocked = false;
        }
        #endregion

        #region Updating Character / Cache

        /// <summary>
        /// Sets the size and position of the character base for each menu: 0.55 scale for Wardrobe,
        /// full scale for Character and Outfit, and 1.65 scale lowered by 0.5 for Mask. With hand
        /// input, the Mask menu leaves the base unchanged.
        /// </summary>
        public void ScaleCharacter(MirusMenuType type)
        {
            if (m_characterBase == null)
                return;

            switch (type)
            {
                case MirusMenuType.Wardrobe:
                    TweenScale(Vector3.one * 0.55f);

                    // With hand input, dummy syncing is stopped by passing null, and the current
                    // dummy's animator is turned back on if there is a dummy.
                    if (GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand))
                    {
                        ToggleDummyIk(null);
                        if (m_currentDisplayDummy == null)
                            return;
                        m_currentDisplayDummy.DummyMovement.SetAnimatorActive(true);
                    }
                    else
                    {
                        // Without hand input, the base is raised and pushed back, and IK on the
                        // current dummy is turned off.
                        TweenMove(new Vector3(0, 0.25f, 0.5f));
                        ToggleCharacterSelected(m_currentDisplayDummy);
                    }
                    break;
                case MirusMenuType.Character:
                case MirusMenuType.CharacterOutfit:
                    if (GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand))
                    {
                        TweenScale(Vector3.one);
                        TweenMove(Vector3.zero);
                    }
                    else
                    {
                        ToggleCharacterSelected(m_currentDisplayDummy);
                        TweenScale(Vector3.one);
                        TweenMove(new Vector3(0, -0.1f, 0));
                    }
                    break;
                case MirusMenuType.CharacterMask:
                    if (GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand))
                        break;
                    TweenScale(Vector3.one * 1.65f);
                    TweenMove(new Vector3(0, -0.5f, 0));
                    break;
            }
        }

        /// <summary>
        /// When the base is inactive, the local position is set at once; otherwise iTween moves it
        /// in local space with easeOutQuad over `time` seconds (0.5 by default). `TweenScale`
        /// follows the same rule for scale.
        /// </summary>
        private void TweenMove(Vector3 newPosition, float time = 0.5f)
        {
            if (!m_characterBase.activeSelf)
            {
                m_characterBase.transform.localPosition = newPosition;
            }
            else
            {
                iTween.MoveTo(m_characterBase, iTween.Hash(
                    "position", newPosition,
                    "islocal", true,
                    "easetype", "easeOutQuad",
                    "time", time));
            }
        }

        private void TweenScale(Vector3 newScale, float time = 0.5f)
        {
            if (!m_characterBase.activeSelf)
            {
                m_characterBase.transform.localScale = newScale;
            }
            else
            {
                iTween.ScaleTo(m_characterBase, iTween.Hash(
                    "scale", newScale,
                    "islocal", true,
                    "easetype", "easeOutQuad",
                    "time", time));
            }
        }

        /// <summary>
        /// Hands the given dummy movement to the workshop player's dummy sync; `ScaleCharacter`
        /// passes null.
        /// </summary>
        private void ToggleDummyIk(DummyMovement dummyMovement)
        {
            PlayerControl.InstanceInWorkshop.StartDummySync(dummyMovement);
        }

        private void ToggleCharacterSelected(DisplayDummy displayDummy)
        {
            if (displayDummy == null)
                return;

            displayDummy.DummyMovement.SetIkEnabled(false);
        }
        #endregion

        #region Equipment

        /// <summary>
        /// Does nothing when there are no vanity buttons or while the `UI_Mirus` menu is
        /// `Wardrobe`. Otherwise it picks the mask or wand equipper for those menus and the outfit
        /// equipper for every other menu.
        /// </summary>
        public void UpdateInfo(string groupName, VanityObject vanityObj, bool unlocked, bool equipped)
        {
            if (m_vanityBtns == null || MonoSingleton<UI_Mirus>.Instance.m_currentMenuType == MirusMenuType.Wardrobe)
                return;

            EquipHandler equipHandler = m_outfitEquipper;
            switch (MonoSingleton<UI_Mirus>.Instance.m_currentMenuType)
            {
                case MirusMenuType.CharacterMask:
                    equipHandler = m_maskEquipper;
                    break;
                case MirusMenuType.CharacterWand:
                    equipHandler = m_wandEquipper;
                    break;
            }

            if (equipHandler != null)
                equipHandler.UpdateItemInfo(groupName, vanityObj, unlocked, equipped);
        }
        #endregion

        #region Character / Outfit
        /// <summary>
        /// Steps one place in `m_availableCharacters` with wrap-around: with 3 characters and the
        /// current one at index 2, forward gives 3, which wraps to 0. If the current character is
        /// not in the list, `IndexOf` gives -1, so forward lands on 0 and backward wraps to the
        /// last index.
        /// </summary>
        public void ScrollCharacter(bool forward)
        {
            int value = m_availableCharacters.IndexOf(CurrentCharacter) + (forward ? 1 : -1);
            if (value < 0)
                value = MaxCharacters;
            else if (value > MaxCharacters)
                value = 0;

            SetCharacter(m_availableCharacters[value]);
        }

        /// <summary>
        /// The dummy moves `m_currentOutfit` to its next or previous outfit. That outfit must be a
        /// key of `m_outfitObjects`, which holds only priced or owned outfits, or the lookup
        /// throws.
        /// </summary>
        public void ScrollOutfit(bool forward)
        {
            if (m_currentDisplayDummy == null)
                return;

            m_currentDisplayDummy.ScrollOutfit(ref m_currentOutfit, forward);

            OutfitType outfitType = m_currentOutfit;
            // The item counts as unlocked when it is in `UnlockedOutfits`, and as equipped when it
            // matches the outfit saved on the player.
            UpdateInfo(CurrentCharacter.ToString(), m_outfitObjects[outfitType],
                GameControl.Instance.Player.Data.UnlockedData.UnlockedOutfits.Contains(outfitType),
                outfitType == GameControl.Instance.Player.Outfit);
        }

        /// <summary>
        /// Plays the menu click, then records the character before switching, so `SwitchCharacter`
        /// and `UpdateInfo` see the new value.
        /// </summary>
        private void SetCharacter(CharacterType character)
        {
            PunSingleton<SoundManager>.Instance.PlayLocalSound("menu_click03", 2);
            CurrentCharacter = character;

            SwitchCharacter(character);
        }

        /// <summary>
        /// The dummy must exist in `m_characters`, which requires `Start` to have run.
        /// </summary>
        private void SwitchCharacter(CharacterType type)
        {
            DisplayDummy displayDummy = m_characters[type];
            if (GameControl.Instance.GetInputAim().ContainsFlag(AimInput.Hand))
                ToggleDummyIk(displayDummy.DummyMovement);
            else
                ToggleCharacterSelected(displayDummy);

            // Only the chosen dummy stays active; every other dummy is hidden.
            foreach (var dummy in m_characters)
                dummy.Value.SetActive(dummy.Key == type);

            m_currentDisplayDummy = displayDummy;
            // The new dummy may change `m_currentOutfit` by ref. The mask is applied again because
            // each dummy wears its own mask.
            m_currentDisplayDummy.SetOutfit(ref m_currentOutfit);
            SetMask(CurrentMaskMesh);
            
            // Runs after `SetMask`'s own `UpdateInfo`, so in the outfit menu the outfit details
            // are the last ones sent.
            UpdateInfo(CurrentCharacter.ToString(), m_outfitObjects[m_currentOutfit],
                GameControl.Instance.Player.Data.UnlockedData.UnlockedOutfits.Contains(m_currentOutfit),
                CurrentOutfit == GameControl.Instance.Player.Outfit);
        }
        #endregion

        #region Mask / Mask Mesh

        /// <summary>
        /// Uses the same wrap-around as `ScrollCharacter`, over the `m_availableMasks` list.
        /// </summary>
        public void ScrollMask(bool right)
        {
            int value = m_availableMasks.IndexOf(CurrentMaskMesh) + (right ? 1 : -1);
            if (value < 0)
                value = MaxMasks;
            else if (value > MaxMasks)
                value = 0;

            SetMask(m_availableMasks[value]);
        }

        /// <summary>
        /// Does nothing without a dummy or for the `Inquisitor` character. Otherwise the dummy
        /// changes `m_currentMask` by ref within the current mesh.
        /// </summary>
        public void ScrollMaskSkin(bool forward)
        {
            if (m_currentDisplayDummy == null || CurrentCharacter == CharacterType.Inquisitor)
                return;

            m_currentDisplayDummy.ScrollMask(ref m_currentMask, CurrentMaskMesh, forward);

            UpdateInfo(CurrentMaskMesh.ToString(), m_maskObjects[m_currentMask],
                GameControl.Instance.Player.Data.UnlockedData.UnlockedMasks.Contains(m_currentMask),
                    CurrentMask == GameControl.Instance.Player.Mask);
        }

        private void SetMask(MaskMeshType mask)
        {
            CurrentMaskMesh = mask;
            
            SwitchMask(mask);
        }

        /// <summary>
        /// The info update runs even without a dummy, using the unchanged `m_currentMask`. That
        /// mask must be a key of `m_maskObjects`, which is null until `Enable` runs.
        /// </summary>
        private void SwitchMask(MaskMeshType meshType)
        {
            if (m_currentDisplayDummy != null)
            {
                m_currentDisplayDummy.SetMask(ref m_currentMask, meshType);
            }
            
            UpdateInfo(CurrentMaskMesh.ToString(), m_maskObjects[m_currentMask],
                GameControl.Instance.Player.Data.UnlockedData.UnlockedMasks.Contains(m_currentMask),
                    CurrentMask == GameControl.Instance.Player.Mask);
        }
        #endregion

        #region Wand

        /// <summary>
        /// Uses the wand enum's numeric value as the position: with 5 base wands, 5 wraps to 0 and
        /// -1 wraps to 4. The result then indexes the keys of `m_wandObjects` in their enumeration
        /// order.
        /// </summary>
        public void ScrollWand(bool forward)
        {
            int value = (int)CurrentWand + (forward ? 1 : -1);
            if (value < 0)
                value = MaxWands;
            else if (value > MaxWands)
                value = 0;

            SetWand(m_wandObjects.Keys.ToList()[value]);
        }

        private void SetWand(WandType wand)
        {
            CurrentWand = wand;
            SwitchWand(wand);
        }

        /// <summary>
        /// A wand is shown when its renderer's name exactly matches the enum name; the parent
        /// object of every other renderer is hidden. `CurrentWand` is set only on a match, and
        /// `UpdateInfo` gets an empty group name.
        /// </summary>
        private void SwitchWand(WandType wand)
        {
            //Iterates the wand gameObjects and assign the current visible wand
            List<Renderer> wands = m_vanityRoller.WandHandler.GetWands();
            for (int i = 0; i < wands.Count; i++)
            {
                bool isCurrentWand = wands[i].name.Equals(wand.ToString());
                wands[i].transform.parent.gameObject.SetActive(isCurrentWand);

                if (isCurrentWand)
                    CurrentWand = wand;
            }

            UpdateInfo(string.Empty, m_wandObjects[CurrentWand],
                GameControl.Instance.Player.Data.UnlockedData.UnlockedWands.Contains(CurrentWand),
                    CurrentWand == GameControl.Instance.Player.Wand);
        }

        #endregion

        #region Save / Equip
        /// <summary>
        /// With `full`, `SetActive(Close, true)` first reloads the current selections from the
        /// player, and only then are the three selections saved.
        /// </summary>
        public void SaveSelection(bool full = false)
        {
            // `full` is also passed as `startMatch`, so an unowned outfit or mask is left on
            // display rather than reverted.
            if (full) 
                SetActive(MirusMenuType.Close, true);
                
            SaveOutfitSelection(full);
            SaveMaskSelection(full);
            SaveWandSelection();
        }

        /// <summary>
        /// Saves the character and outfit only if the player owns the outfit. Otherwise, unless
        /// `startMatch` is set, the display goes back to the player's saved character.
        /// </summary>
        public void SaveOutfitSelection(bool startMatch = false)
        {
            OutfitType outfit = CurrentOutfit;
            if (GameControl.Instance.Player.OwnsOutfit(outfit))
            {
                CharacterType character = CurrentCharacter;
                GameControl.Instance.Player.Character = character;
                GameControl.Instance.Player.Outfit = outfit;
            }
            else if (!startMatch)
            {
                SetCharacter(GameControl.Instance.Player.Character);
            }
        }

        /// <summary>
        /// Same rule for masks: an owned mask saves both the mesh and the skin; otherwise, unless
        /// `startMatch` is set, the display goes back to the saved mesh.
        /// </summary>
        public void SaveMaskSelection(bool startMatch = false)
        {
            MaskType mask = CurrentMask;
            if (GameControl.Instance.Player.OwnsMask(mask))
            {
                MaskMeshType maskMesh = CurrentMaskMesh;
                GameControl.Instance.Player.MaskMesh = maskMesh;
                GameControl.Instance.Player.Mask = mask;
            }
            else if (!startMatch)
            {
                SetMask(GameControl.Instance.Player.MaskMesh);
            }
        }

        /// <summary>
        /// Saves the wand with no ownership check.
        /// </summary>
        public void SaveWandSelection()
        {
            GameControl.Instance.Player.Wand = CurrentWand;
            // Refreshes the workshop wand in `SpellSelectUI` to match the saved wand, then closes
            // spell selection and its slots.
            MonoSingleton<SpellSelectUI>.Instance.WorkshopWand.ChangeWandLooks(true, true);
            MonoSingleton<SpellSelectUI>.Instance.SetSpellSelectionActive(false, false, false);
            MonoSingleton<SpellSelectUI>.Instance.EnableSpellSlots(false);
            MonoSingleton<SpellSelectUI>.Instance.WorkshopWand.UpdateRelicIconSharedMaterials(false);
        }
        #endregion

        #region Cache / Character / Wand Objects
        public void EnableCacheObject()
        {
            m_vanityRoller.ShowCacheObject();
        }

        /// <summary>
        /// The flag is passed to the roller unchanged; false hides the cache object with no hollow
        /// version.
        /// </summary>
        public void DisableCacheObject(bool allowHollowCacheObject = false)
        {
            m_vanityRoller.HideCacheObject(allowHollowCacheObject);
        }

        public void EnableCharacter()
        {
            m_vanityRoller.ShowCharacter();
        }

        public void DisableCharacter()
        {
            m_vanityRoller.HideCharacter();
        }

        public void EnableWandObject()
        {
            m_vanityRoller.ShowWand();
        }

        public void DisableWandObject()
        {
            m_vanityRoller.HideWand();
        }
        #endregion

        #endregion

        #region Private Access
        #endregion

    }
}
