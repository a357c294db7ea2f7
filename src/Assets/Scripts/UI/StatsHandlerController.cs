/*
 * Drives the local player's wand-mounted HP and mana gauges every frame. Each gauge uses the
 * shader ranges "_LowValue" and "_MaxValue". A total bar follows the current fraction at once,
 * while a spent bar drains behind it at m_lerpSpeed per second to show recent loss; for mana, a
 * cost bar marks the slice the active spell would use. Crossing the active spell's cost tints the
 * mana bar and plays one of two clips, and regaining castable mana also triggers haptics. Relic
 * icons fade with whether their spell is affordable, and Start parents the object to the wand once
 * it exists.
 */
using System.Collections;
using UnityEngine;
using Assets.Scripts.Utils;
using Assets.Scripts.WandsInput.Haptics;
using Assets.Scripts.Relics;

namespace Assets.Scripts.UI {
    public class StatsHandlerController : MonoBehaviour {
        [SerializeField]
        private HapticsData m_canCastHapticsData;
        [SerializeField]
        private Renderer m_totalMana;
        [SerializeField]
        private Renderer m_manaSpent;
        [SerializeField]
        private Renderer m_manaCost;
        [SerializeField]
        private Renderer m_healthTotal;
        [SerializeField]
        private Renderer m_healthSpent;

        private Player.PlayerControl m_playerControl;
        private Renderer m_aimRenderer;
        private AudioSource m_audioSource;
        private Color m_manaColorStart;
        private Color m_healthNoiseColorStart;
        [SerializeField]
        private AudioClip[] m_manaSounds = new AudioClip[2];

        [SerializeField]
        private float m_lerpSpeed = .5f;
        [SerializeField]
        private Color m_insufficientManaColor = Color.yellow;
        [SerializeField]
        private Color m_armorHealthColor = Color.yellow;
        private void Start() {
            // The starting colors are captured so that the mana tint and armor color can be
            // restored.
            m_manaColorStart = m_manaCost.material.color;
            m_healthNoiseColorStart = m_healthTotal.material.GetColor("_NoiseColor");
            m_audioSource = GetComponent<AudioSource>();
            // Bound once to the local player; Update and the coroutines dereference it without
            // further checks.
            m_playerControl = PlayerManager.Instance.LocalPlayer;
            StartCoroutine(SetParentAndPosition());
        }

        private void Update() {

            if (!gameObject.activeSelf || PunSingleton<SceneControl>.Instance.GameOver || m_playerControl.Wielder == null) {
                return;
            }
            UpdateHealth();
            UpdateMana();
            UpdateRelicIcon();
        }

        public void SetArmorActive(bool active) {
            // Armor swaps the health noise color; false restores the color captured in Start.
            m_healthTotal.material.SetColor("_NoiseColor", active ? m_armorHealthColor : m_healthNoiseColorStart);
        }

        private void UpdateHealth() {
            m_healthTotal.material.SetFloat("_MaxValue", m_playerControl.Wielder.HpFill);

            // Drops are drained gradually: with spent at 0.8, HP at 0.5 and m_lerpSpeed 0.5, the
            // spent bar reaches 0.5 after 0.6 s. Rises snap immediately.
            if (m_healthSpent.material.GetFloat("_MaxValue") > m_playerControl.Wielder.HpFill) {
                m_healthSpent.material.SetFloat("_MaxValue", m_healthSpent.material.GetFloat("_MaxValue") - Time.deltaTime * m_lerpSpeed);
            } else {
                m_healthSpent.material.SetFloat("_MaxValue", m_playerControl.Wielder.HpFill);
            }
            // With _LowValue at the current HP, the spent segment covers only the lost part.
            m_healthSpent.material.SetFloat("_LowValue", m_playerControl.Wielder.HpFill);
        }

        private void UpdateMana() {
            if (m_playerControl.Wand == null) {
                return;
            }
            m_totalMana.material.SetFloat("_MaxValue", m_playerControl.Wielder.ManaFill);
            if (m_manaSpent.material.GetFloat("_MaxValue") > m_playerControl.Wielder.ManaFill) {
                m_manaSpent.material.SetFloat("_MaxValue", m_manaSpent.material.GetFloat("_MaxValue") - Time.deltaTime * m_lerpSpeed);
            } else {
                m_manaSpent.material.SetFloat("_MaxValue", m_playerControl.Wielder.ManaFill);
            }
            m_manaSpent.material.SetFloat("_LowValue", m_playerControl.Wielder.ManaFill);

            // The cast cost is divided by 100 before comparing with the fill; e.g. a cost of 25
            // needs ManaFill above 0.25.
            if (m_playerControl.Wand.ActiveSpell.GetCastCost() / 100f > m_playerControl.Wielder.ManaFill) {
                // Comparing the current color makes the sound and haptics fire once per crossing,
                // not every frame.
                if (m_totalMana.material.color != m_insufficientManaColor) {
                    m_totalMana.material.color = m_insufficientManaColor;
                    PlaySfx(0);
                }
            } else {
                if (m_totalMana.material.color != m_manaColorStart) {
                    m_totalMana.material.color = m_manaColorStart;
                    GameControl.Instance.Platform.TriggerHaptics(m_canCastHapticsData, false);
                    PlaySfx(1);
                }
            }

            m_manaCost.material.SetFloat("_MaxValue", m_playerControl.Wielder.ManaFill);
            // The cost segment spans from ManaFill minus the cost up to ManaFill; e.g. 0.6 with
            // cost 25 gives 0.35 to 0.6.
            m_manaCost.material.SetFloat("_LowValue", m_playerControl.Wielder.ManaFill - (m_playerControl.Wand.ActiveSpell.GetCastCost() / 100f));
        }

        private void UpdateRelicIcon() {
            // Spell i pairs with relic i - 1, so spell 0 has no icon. Health-cost spells are
            // skipped.
            if (m_playerControl.Wand == null || m_playerControl.Wand.m_availableSpells.IsEmpty() || m_playerControl.Wand.m_relics.IsEmpty()) {
                return;
            }
            for (int i = 1; i < m_playerControl.Wand.m_availableSpells.Count; i++) {
                if (m_playerControl.Wand.m_availableSpells[i].CostType == Enums.CostType.Health) {
                    continue;
                }
                if (m_playerControl.Wand.m_availableSpells[i].GetCastCost() / 100f > m_playerControl.Wielder.ManaFill) {
                    Relic relic = m_playerControl.Wand.m_relics[i - 1];
                    // A fade starts only from fully opaque or fully clear, so a fade already in
                    // progress is not started again.
                    if (relic.IconRenderer.material.GetColor("_TintColor").a >= 1) {
                        StartCoroutine(Fade(i, false));
                    }
                } else {
                    Relic relic = m_playerControl.Wand.m_relics[i - 1];
                    if (relic.IconRenderer.material.GetColor("_TintColor").a <= 0) {
                        StartCoroutine(Fade(i, true));
                    }
                }
            }
        }

        private void PlaySfx(int clipIndex) {
            if (m_audioSource == null) {
                return;
            } else if (m_audioSource.isPlaying && m_audioSource.clip != m_manaSounds[clipIndex]) {
                m_audioSource.Stop();
            }
            m_audioSource.clip = m_manaSounds[clipIndex];
            m_audioSource.Play();
        }

        private IEnumerator SetParentAndPosition() {
            // Polls every frame until the wand exists, then attaches at the wand tip with zero
            // local rotation.
            while (m_playerControl.PlayerWand == null) {
                yield return null;
            }
            transform.SetParent(m_playerControl.PlayerWand.transform);
            transform.localRotation = Quaternion.identity;
            transform.position = m_playerControl.Wand.GetTipPosition(0f);
        }

        private IEnumerator Fade(int iconId, bool brighten) {
            // Converts the spell index into a relic index.
            iconId--;
            float timer = 0;
            Material iconMat = m_playerControl.Wand.m_relics[iconId].IconRenderer.material;
            Color newColor = iconMat.GetColor("_TintColor");
            while (timer < 0.3f) {
                timer += Time.deltaTime;
                // Alpha ramps over 0.3 s; the last step can push it past 1 or below 0, which still
                // satisfies the checks in UpdateRelicIcon.
                newColor.a = brighten ? timer / 0.3f : 1 - (timer / 0.3f);
                iconMat.SetColor("_TintColor", newColor);
                yield return null;
            }
        }
    }
}
