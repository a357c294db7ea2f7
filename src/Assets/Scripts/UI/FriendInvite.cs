/*
 * Represents one invite slot in the friends list. SetUser stores a user's invite token and room
 * id, shows the user's id as text and starts a coroutine that downloads the avatar image.
 * SendInvite passes the room and token to GameControl.InviteUser and hides the slot.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(Image))]
    public class FriendInvite : MonoBehaviour
    {
        [SerializeField] private Image m_image;
        [SerializeField] private TextMeshPro m_textMesh;

        private string m_oculusId;
        private string m_inviteToken;
        private ulong m_roomId;

        public void SetUser(string oculusId, string inviteToken, ulong roomId, string image)
        {
            // Leaves the slot untouched when either serialized reference is missing.
            if (m_image == null || m_textMesh == null)
                return;

            m_oculusId = oculusId;
            m_inviteToken = inviteToken;
            m_roomId = roomId;
            m_textMesh.text = oculusId;
            StartCoroutine(LoadImage(image));
        }

        public void SendInvite()
        {
            GameControl.Instance.InviteUser(m_roomId, m_inviteToken);
            gameObject.SetActive(false);
        }

        private IEnumerator LoadImage(string image)
        {
            WWW www = new WWW(image);
            yield return www;
            // Builds a sprite from a 300 by 300 region at the texture's bottom-left corner,
            // pivoted at that corner, then sizes the Image to it.
            m_image.sprite = Sprite.Create(www.texture, new Rect(0, 0, 300, 300), new Vector2(0, 0));
            m_image.SetNativeSize();
        }
    }
}
