/*
 * Radial entry that stands for one loadout wand and forwards look and interact events to it. On
 * each look the tooltip is rebuilt from the player's saved loadout for that wand index, with one
 * localized spell name per line. Hover tints the radial renderer through its _TintColor. Showing
 * or hiding the entry also shows or hides the loadout wand.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Utils;
using UnityEngine;

using I2Dev = I2.Loc;

namespace Assets.Scripts.UI.SpellSelection
{
    public class RadialElement_Wand : RadialElement
    {
        [Header("Wand Selection")]
        [SerializeField]
        private LoadoutWand m_loadoutWand = null;
        [SerializeField]
        private Renderer m_radialRenderer = null;
        [SerializeField]
        private Color m_highlightColor;
        [SerializeField]
        private Color m_originalColor;

        private void OnEnable()
        {
        }

        public override void SetElementActive(bool active)
        {
            base.SetElementActive(active);

            if (m_loadoutWand != null)
            {
                m_loadoutWand.gameObject.SetActive(active);
            }
        }

        private void SetElementSelected(bool value)
        {
            if (m_radialRenderer == null) { return; }

            m_radialRenderer.material.SetColor("_TintColor", value ? m_highlightColor : m_originalColor);
        }

        public override void Interact()
        {
            // The tooltip is cleared before the wand handles the interaction.
            WriteTooltip(string.Empty);

            if (m_loadoutWand != null)
            {
                m_loadoutWand.Interact();
                // Runs the look-exit path right after the interaction, so the wand, tint and scale
                // return to their idle state.
                LookExit();
            }

            base.Interact();
        }

        public override void LookEnter()
        {
            // Rebuilt on each look so it matches the current loadout; base.LookEnter then writes
            // it.
            SetTooltip(GetLoadoutTooltip());
            SetElementSelected(true);

            if (m_loadoutWand != null)
            {
                m_loadoutWand.LookEnter();
            }

            base.LookEnter();
        }

        public override void LookExit()
        {
            if (m_loadoutWand != null)
            {
                m_loadoutWand.LookExit();
            }

            SetElementSelected(false);
            base.LookExit();
        }

        private string GetLoadoutTooltip()
        {
            if (m_loadoutWand == null) { return string.Empty; }

            // The loadout wand's index selects which saved loadout is listed.
            var spells = GameControl.Instance.Player.Data.Loadouts[m_loadoutWand.WandIndex].Spells;
            var assignedSpells = string.Empty;

            foreach (Spell spell in spells)
            {
                if (spell == Spell.Spell_Teleport) { continue; }

                // An enum name "Spell_X" becomes the key "Spells/Names/X".
                assignedSpells += I2Dev.ScriptLocalization.Get("Spells/Names/{0}".Form(spell.ToString().Replace("Spell_", string.Empty)));

                assignedSpells += "\n";
            }

            // The trailing newline is removed, and a loadout with no listed spells gives an empty
            // string.
            return assignedSpells.TrimEnd('\n');
        }
    }
}
