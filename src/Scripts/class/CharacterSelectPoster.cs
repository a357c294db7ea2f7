/*
 * Interactive poster that cycles the selected character index through the characters available to
 * this player. It applies that character's outfit and mask and shows the matching third of the
 * poster texture. MaxNumCharacters comes from SetMaxCharacters, and the index is published as a
 * Photon player property on Start.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.WandsInput;
using UnityEngine;

//! Poster that lets the player scroll through the playable characters
public class CharacterSelectPoster : InteractObject
{
    #region Instanced Members

    [Header("Character Select")]
    public GameObject m_effectObj;
    /// <summary>
    /// Only x is ever set, so the texture shifts horizontally.
    /// </summary>
    private Vector2 m_offsetVector;

    public int MaxNumCharacters { get; private set; }

    private Material OriginalMat
    {
        get
        {
            // Renderer.material makes a per-object copy on first access; caching it makes later
            // offset and highlight swaps reuse that copy.
            if (m_originalMat == null)
            {
                m_originalMat = GetComponent<Renderer>().material;
            }

            return m_originalMat;
        }
    }
    #endregion

    #region Instanced Methods
    public override void Start()
    {
        base.Start();

        if (m_effectObj != null)
            m_effectObj.SetActive(false);

        // Publishes the current character index as the "C0" player property.
        PlayerProperty.SetPlayerProperty("C0", GameControl.CharacterIndex, PhotonNetwork.player);
        SetCorrectResources();
    }

    public void SetMaxCharacters()
    {
        // Three characters if all spells are unlocked, else two.
        MaxNumCharacters = GameControl.Instance.Player.HaveUnlockedAllSpells() ? 3 : 2;
        SetTextureOffset();
    }

    protected override void Interact()
    {
        ScrollCharacter();
    }

    protected override void Interact(InputButtons inputBtn)
    {
        // If player used the 'Shift' button when being close to the poster, scroll through the different characters
        if (inputBtn == InputButtons.Shift)
        {
            ScrollCharacter();
        }
    }

    protected override void SetHighlighted(bool value)
    {
        m_affectedMesh.GetComponent<Renderer>().material = (value) ? m_highlightMat : OriginalMat;
    }

    private void ScrollCharacter()
    {
        // Wraps around: with a max of 2 the index goes 0, 1, 0; with 3 it goes 0, 1, 2, 0. An
        // index already at or above max-1 resets to 0.
        if (GameControl.CharacterIndex >= MaxNumCharacters - 1)
        {
            GameControl.CharacterIndex = 0;
        }
        else
        {
            GameControl.CharacterIndex++;
        }

        SetCorrectResources();
        ChangeCharacter();
    }

    private void SetCorrectResources()
    {
        // Index 2 or higher changes only the outfit and keeps the previous mask settings.
        switch (GameControl.CharacterIndex)
        {
            case 0:
                GameControl.Instance.Player.Outfit = OutfitType.Weyman_1;
                GameControl.Instance.Player.MaskMesh = MaskMeshType.Frenzied;
                GameControl.Instance.Player.Mask = MaskType.Frenzied_1;
                break;
            case 1:
                GameControl.Instance.Player.Outfit = OutfitType.Blau_1;
                GameControl.Instance.Player.MaskMesh = MaskMeshType.Tranquil;
                GameControl.Instance.Player.Mask = MaskType.Tranquil_1;
                break;
            default:
                GameControl.Instance.Player.Outfit = OutfitType.Inquisitor_1;
                break;
        }
    }

    private void ChangeCharacter()
    {
        SoundManager.Instance.PlayLocalSoundAtPoint("menu_click03", 1.0f, transform.position, 2);

        SetTextureOffset();
    }

    private void SetTextureOffset()
    {
        // Each character takes a third of the texture width; index 2 gives x ≈ 0.667.
        m_offsetVector.x = (GameControl.CharacterIndex) * 0.33333334f;
        OriginalMat.mainTextureOffset = m_offsetVector;
        // The highlight material gets the same offset so highlighting does not change the shown
        // character.
        m_highlightMat.mainTextureOffset = m_offsetVector;
    }

    #endregion
}
