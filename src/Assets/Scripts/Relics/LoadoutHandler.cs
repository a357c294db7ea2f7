/*
 * Shows and hides the lobby wand-selection object, its first child, on lobby pre-match and
 * post-match events and on match reset. Each active wand's icon and interaction lock follow
 * whether WandManager reports its loadout as complete. When the selection opens, the handler moves
 * in front of the player according to the platform. Choosing a wand or loadout sets
 * WandManager.ActiveWandIndex and updates the LobbyUI loadout text. While m_shouldToggle is false,
 * every path that would show the selection hides it instead.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.Platform;
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Relics
{
    public class LoadoutHandler : MonoBehaviour
    {
        /// <summary>
        /// Cached first child holding the wand visuals; filled on first use by WandParent.
        /// </summary>
        private GameObject m_wandParent = null;
        private List<LoadoutWand> m_wands = new List<LoadoutWand>();
        /// <summary>
        /// When false, EnableWandSelection and both SetWandSelectionActive overloads hide the
        /// selection instead of showing it.
        /// </summary>
        private bool m_shouldToggle = true;

        /// <summary>
        /// Requires at least one child; GetChild(0) throws on an object with no children.
        /// </summary>
        private GameObject WandParent
        {
            get
            {
                if (m_wandParent == null)
                    m_wandParent = transform.GetChild(0).gameObject;

                return m_wandParent;
            }
        }
        public bool IsActive
        {
            get { return WandParent.activeSelf; }
        }

        private void OnEnable()
        {
            LobbyManager.OnEnterPreMatch += EnableWandSelection;
            LobbyManager.OnEnterPostMatch += DisableWandSelection;

            // SceneControl may not exist yet, so the reset subscription is skipped and not
            // retried.
            if (SceneControl.Instance != null)
                SceneControl.Instance.OnMatchReset += OnReset;
        }

        private void OnDisable()
        {
            LobbyManager.OnEnterPreMatch -= EnableWandSelection;
            LobbyManager.OnEnterPostMatch -= DisableWandSelection;

            if (SceneControl.Instance != null)
                SceneControl.Instance.OnMatchReset -= OnReset;
        }

        private void Start()
        {
            // Includes inactive wands, so wands hidden at startup are still tracked and their
            // active state is checked on every refresh.
            m_wands.AddRange(GetComponentsInChildren<LoadoutWand>(true));
        }

        /// <summary>
        /// Resolves to the position/rotation overload; since active is false, the default position
        /// is never applied.
        /// </summary>
        public void OnReset()
        {
            SetWandSelectionActive(false);
        }

        private void EnableWandSelection()
        {
            if (!m_shouldToggle)
            {
                DisableWandSelection();
                return;
            }

            // on pre-match we want to reset which wand icons are being used
            foreach (var loadoutWand in m_wands)
            {
                // Inactive wands are skipped. For each active wand, a complete loadout shows its
                // icon and unlocks it, and an incomplete one hides its icon and locks it.
                if (!loadoutWand.gameObject.activeSelf)
                    continue;

                var isComplete = WandManager.GetLoadoutComplete(loadoutWand.WandIndex);
                loadoutWand.IconParent.gameObject.SetActive(isComplete);
                loadoutWand.LockInteractionAndLook(!isComplete);
            }

            for (var i = 0; i < m_wands.Count; i++)
            {
                var loadoutWand = m_wands[i];

                if (!loadoutWand.gameObject.activeSelf)
                    continue;

                var isComplete = WandManager.GetLoadoutComplete(loadoutWand.WandIndex);
                loadoutWand.IconParent.gameObject.SetActive(isComplete);
                loadoutWand.LockInteractionAndLook(!isComplete);
            }

            WandParent.SetActive(true);
        }

        private void DisableWandSelection()
        {
            WandParent.SetActive(false);

            // The loadout text is cleared whenever the selection closes through this path.
            var lobbyUI = MonoSingleton<LobbyUI>.Instance;
            if (lobbyUI != null)
                lobbyUI.EmptyLoadoutString();
        }

        /// <summary>
        /// This overload changes only icon visibility; it leaves each wand's interaction lock as it
        /// was, unlike the position overload.
        /// </summary>
        public void SetWandSelectionActive(bool active, Player.PlayerControl player)
        {
            if (!m_shouldToggle)
                active = false;

            if (active)
                UpdatePositionAndRotation(player);

            for (var i = 0; i < m_wands.Count; i++)
            {
                var loadoutWand = m_wands[i];

                if (!loadoutWand.gameObject.activeSelf)
                    continue;

                var isComplete = WandManager.GetLoadoutComplete(loadoutWand.WandIndex);
                // An icon is shown only when its loadout is complete and the selection is being
                // activated.
                loadoutWand.IconParent.gameObject.SetActive(isComplete ? active : false);
            }

            WandParent.SetActive(active);
            // Also switches every RadialElement_Wand interact object to match.
            InteractObject.SetIObjsActive(typeof(RadialElement_Wand), active);
        }

        /// <summary>
        /// When activating without arguments, the handler moves to the world origin with a default
        /// Quaternion.
        /// </summary>
        public void SetWandSelectionActive(bool active, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion))
        {
            if (!m_shouldToggle)
                active = false;

            if (active)
                UpdatePositionAndRotation(position, rotation);

            for (var i = 0; i < m_wands.Count; i++)
            {
                var loadoutWand = m_wands[i];

                if (!loadoutWand.gameObject.activeSelf)
                    continue;

                var isComplete = WandManager.GetLoadoutComplete(loadoutWand.WandIndex);
                // A wand is locked unless its loadout is complete and the selection is being
                // activated.
                loadoutWand.LockInteractionAndLook(!(isComplete ? active : false));
                loadoutWand.IconParent.gameObject.SetActive(isComplete ? active : false);
            }

            WandParent.SetActive(active);
            InteractObject.SetIObjsActive(typeof(RadialElement_Wand), active);
        }

        /// <summary>
        /// Always closes the selection first; with skipChange it stops there and leaves the active
        /// wand unchanged.
        /// </summary>
        public void SelectWand(int index, bool skipChange = false)
        {
            SetWandSelectionActive(false);

            if (skipChange)
                return;

            WandManager.ActiveWandIndex = index;
            var lobbyUI = MonoSingleton<LobbyUI>.Instance;
            if (lobbyUI != null)
                lobbyUI.SetLoadoutText(GameControl.Instance.Player.GetLoadoutSpells(index), true);
        }

        /// <summary>
        /// Unlike SelectWand, this does not close the selection; it refreshes each tracked wand's
        /// state after the index changes.
        /// </summary>
        public void UpdateActiveLoadout(int index, List<Spell> loadout, bool skipChange = false)
        {
            if (skipChange)
                return;

            WandManager.ActiveWandIndex = index;
            var lobbyUI = MonoSingleton<LobbyUI>.Instance;
            if (lobbyUI != null)
                lobbyUI.SetLoadoutText(loadout?.ToArray(), true);

            foreach (var loadoutWand in m_wands)
            {
                loadoutWand.UpdateState();
            }
        }

        public void UpdateSelectedSpellList(List<Spell> loadout)
        {
            var lobbyUI = MonoSingleton<LobbyUI>.Instance;
            if (lobbyUI != null)
                lobbyUI.SetLoadoutText(loadout?.ToArray(), false);
        }

        /// <summary>
        /// The text is cleared only when no wand is highlighted, so moving off one wand onto
        /// another keeps its list shown.
        /// </summary>
        public void TryNullSelectedSpellList()
        {
            foreach (var loadoutWand in m_wands)
            {
                if (loadoutWand.CurrentState == WandStates.Highlighted)
                    return;
            }

            UpdateSelectedSpellList(null);
        }

        /// <summary>
        /// Does nothing when player is null.
        /// </summary>
        private void UpdatePositionAndRotation(Player.PlayerControl player)
        {
            if (player == null)
                return;

            var playerToCanvasDis = Vector3.zero;

            // On Daydream the canvas sits 1.35 units along the aim and 0.25 lower; the other
            // listed platforms use the aim's forward point at distance 0. Any other platform keeps
            // Vector3.zero, so the canvas goes to the world origin.
            switch (GameControl.Instance.Platform.Type)
            {
                case PlatformType.GearVr:
                case PlatformType.Pico:
                case PlatformType.Rift:
                case PlatformType.Steam:
                case PlatformType.Viveport:
                    playerToCanvasDis = player.Aim.GetForwardPoint(0);
                    break;
                case PlatformType.Daydream:
                    playerToCanvasDis = player.Aim.GetForwardPoint(1.35f);
                    playerToCanvasDis.y -= 0.25f;
                    break;
                default:
                    break;
            }

            // Faces the canvas along the line from the camera pivot to its position, so its
            // forward points away from the viewer.
            var rotation = Quaternion.LookRotation(playerToCanvasDis - player.CameraPivotTransform.position);
            UpdatePositionAndRotation(playerToCanvasDis, rotation);
        }

        private void UpdatePositionAndRotation(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}
