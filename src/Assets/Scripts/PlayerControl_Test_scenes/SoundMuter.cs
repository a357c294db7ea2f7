/*
 * Silences an AudioSource while the player stands on the connected tile and restores full volume
 * elsewhere, searching for the player on frames where none is assigned.
 */
using UnityEngine;
using Assets.Scripts.Player;

public class SoundMuter : MonoBehaviour
{
    public Assets.Scripts.Tiles.Tile m_connectedTile;
    public AudioSource m_muteSource;
    public PlayerControl m_player;
    void Update()
    {
        if (m_player == null)
        {
            m_player = GameObject.FindObjectOfType<PlayerControl>();
            return;
        }

        if (m_player.Movement.GetCurrentTile() == m_connectedTile)
        {
            if (m_muteSource.volume > 0)
            {
                m_muteSource.volume = 0;
            }
        }
        else
        {
            if (m_muteSource.volume == 0)
            {
                m_muteSource.volume = 1;
            }
        }
    }
}
