/*
 * Handles presses on a buy button. When the button is enabled, a set spell is bought and unlocked;
 * otherwise a set wand is unlocked. The unlock sound then plays.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.UI;
using Assets.Scripts.WandsInput;
using UnityEngine;

public class BtnBuy : InteractBtn
{
	public Spell CurrentSpell {get; set;}
	public WandType CurrentWand {get; set;}

	protected override void SetTextColors()
	{
		m_textColors = new Color[]{Color.black, Color.white, Colors.TextInactive};
	}

	protected override void Interact()
	{
		if (!m_enabled)
		{
			return;
		}
		base.Interact();
		// A set spell takes priority over a set wand. If both are None, nothing is bought but the
		// sound still plays.
		if (CurrentSpell != Spell.None)
		{
			Assets.Scripts.GameControl.Instance.BuySpell(CurrentSpell);
			SpellSelectUI.Instance.UnlockSpell(CurrentSpell);
		}
		else if (CurrentWand != WandType.None)
		{
			SpellSelectUI.Instance.UnlockWand(CurrentWand);
		}
		SoundManager.Instance.PlayLocalSound("relic_unlock");
	}

	protected override void Interact(InputButtons inputBtn)
	{
        if (!m_enabled)
        {
            return;
        }
        // Only the left trigger counts as a press from wand input. Other buttons return before any
        // base handling runs.
        if (inputBtn != InputButtons.LeftTrigger)
        {
            return;
        }
        if (CurrentSpell != Spell.None)
		{
			// Unlike the parameterless overload, this one runs the base handler only when there is
			// a spell or wand to act on.
			base.Interact(inputBtn);
			Assets.Scripts.GameControl.Instance.BuySpell(CurrentSpell);
			SpellSelectUI.Instance.UnlockSpell(CurrentSpell);
		}
		else if (CurrentWand != WandType.None)
		{
			base.Interact(inputBtn);
			SpellSelectUI.Instance.UnlockWand(CurrentWand);
		}
		SoundManager.Instance.PlayLocalSound("relic_unlock");
	}

	/// <summary>
	/// Visibility and interactability are switched together.
	/// </summary>
	public void SetEnabled(bool enable)
	{
		gameObject.SetActive(enable);
        SetInteractable(enable);
    }
}
