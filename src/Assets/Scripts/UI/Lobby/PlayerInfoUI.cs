/*
 * Fills the lobby's name, rating-title and level texts for the local player and the opponent from
 * Photon player properties, and after a match their health, mana, damage and pickup columns. A
 * wielder spawn routes to the player or opponent side by Owner.isLocal. A disconnect clears both
 * sides and refills only the local player. A level-up event rewrites the local level.
 */
using DG.Tweening;
using I2.Loc;
using Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Network;
using Assets.Scripts.UI.Common;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Tweeners;

namespace Assets.Scripts.UI.Lobby
{
	public class PlayerInfoUI : UnityEngine.MonoBehaviour
	{
		[SerializeField]
		private WandsTweenerController m_ratingTweener;

		[Header("Player")]
		[SerializeField]
		private TextMeshPro m_playerName;
		[SerializeField]
		private TextMeshPro m_playerTitle;
		[SerializeField]
		private TextMeshPro m_playerLevel;
		[SerializeField]
		private TextMeshPro m_playerRating;

		[Header("Opponent")]
		[SerializeField]
		private TextMeshPro m_opponentName;
		[SerializeField]
		private TextMeshPro m_opponentTitle;
		[SerializeField]
		private TextMeshPro m_opponentLevel;
		[SerializeField]
		private TextMeshPro m_opponentRating;

		[Header("Post")]
		[SerializeField]
		private GameObject m_playerPostGo;
		[SerializeField]
		private TextMeshPro m_playerHealth;
		[SerializeField]
		private TextMeshPro m_opponentHealth;
		[SerializeField]
		private TextMeshPro m_playerMana;
		[SerializeField]
		private TextMeshPro m_opponentMana;
		[SerializeField]
		private TextMeshPro m_playerDamage;
		[SerializeField]
		private TextMeshPro m_opponentDamage;
		[SerializeField]
		private TextMeshPro m_playerPickups;
		[SerializeField]
		private TextMeshPro m_opponentPickups;

		private float m_counterDelay = 1f;
		private float m_counterSpeed = 1f;

		/// <summary>
		/// Every subscription here is removed in OnDisable. PlayerManager.Instance must exist
		/// whenever this component is enabled.
		/// </summary>
		private void OnEnable()
		{
			PlayerManager.Instance.OnWielderSpawned += UpdateWielderInfo;
			NetworkMain.OnPlayerDisconnected += OnPhotonPlayerDisconnected;
			ExperienceHandler.PlayerLevelUp += UpdatePlayerLevel;
		}

		private void OnDisable()
		{
			PlayerManager.Instance.OnWielderSpawned -= UpdateWielderInfo;
			NetworkMain.OnPlayerDisconnected -= OnPhotonPlayerDisconnected;
			ExperienceHandler.PlayerLevelUp -= UpdatePlayerLevel;
		}

		/// <summary>
		/// EmptyAllFields does not touch the stats columns, so the opponent's post-match stats keep
		/// their last values.
		/// </summary>
		void OnPhotonPlayerDisconnected(PhotonPlayer player)
		{
			EmptyAllFields();
			UpdatePlayerInfo(PhotonNetwork.player);
		}

		/// <summary>
		/// Starts with blank texts. Start hides the player's post group, and UpdatePostMatchInfo
		/// shows it again after a match.
		/// </summary>
		private void Awake()
		{
			EmptyAllFields();
			EmptyOpponentGameStats();
		}

		void Start()
		{
			m_playerPostGo.gameObject.SetActive(false);
		}

		void EmptyAllFields()
		{
			m_playerName.text = string.Empty;
			m_opponentName.text = string.Empty;
			m_playerTitle.text = string.Empty;
			m_opponentTitle.text = string.Empty;
			m_playerLevel.text = string.Empty;
			m_opponentLevel.text = string.Empty;
			m_playerRating.text = string.Empty;
			m_opponentRating.text = string.Empty;
		}

		void EmptyOpponentGameStats()
		{
			m_opponentHealth.text = string.Empty;
			m_opponentMana.text = string.Empty;
			m_opponentDamage.text = string.Empty;
			m_opponentPickups.text = string.Empty;
		}

		void ShowPreInfo()
		{
			m_playerPostGo.gameObject.SetActive(false);
		}

		/// <summary>
		/// Skipped in pre-match or for a null player. Player values end in " -" and opponent values
		/// start with "- ", so side by side they read like "12 - 9". The properties are cast
		/// directly to int.
		/// </summary>
		void UpdatePostMatchInfo(PhotonPlayer photonPlayer, bool isPlayer)
		{
			if (LobbyManager.Instance.IsPreMatchActive || photonPlayer == null)
				return;

			int health = (int)PlayerProperty.GetPlayerProperty("HP", photonPlayer);
			int mana = (int)PlayerProperty.GetPlayerProperty("MA", photonPlayer);
			int damage = (int)PlayerProperty.GetPlayerProperty("DD", photonPlayer);
			int pickups = (int)PlayerProperty.GetPlayerProperty("PU", photonPlayer);

			if (isPlayer)
			{
				m_playerPostGo.gameObject.SetActive(true);
				m_playerHealth.text = string.Format("{0} -", health);
				m_playerMana.text = string.Format("{0} -", mana);
				m_playerDamage.text = string.Format("{0} -", damage);
				m_playerPickups.text = string.Format("{0} -", pickups);
			}
			else
			{
				m_opponentHealth.text = string.Format("- {0}", health);
				m_opponentMana.text = string.Format("- {0}", mana);
				m_opponentDamage.text = string.Format("- {0}", damage);
				m_opponentPickups.text = string.Format("- {0}", pickups);
			}
		}

		void UpdateWielderInfo(Wielder w)
		{
			if (w.Owner.isLocal)
			{
				UpdatePlayerInfo(w.Owner);
			}
			else
			{
				UpdateOpponentInfo(w.Owner);
			}
		}

		void UpdatePlayerLevel(int newLevel)
		{
			m_playerLevel.text = newLevel.ToString();
		}

		/// <summary>
		/// An empty name falls back to "Unknown". The title comes from the "EL" value through
		/// RatingToTitle. The level comes from "PL" in pre-match and from
		/// LobbyArenaControl.PlayerLevel afterwards.
		/// </summary>
		void UpdatePlayerInfo(PhotonPlayer owner)
		{
			m_playerName.text = string.IsNullOrEmpty(owner.name) ? "Unknown" : owner.name;

			int elo = (int)PlayerProperty.GetPlayerProperty("EL", owner);
			m_playerTitle.text = ScriptLocalization.Get("Rating/" + elo.RatingToTitle());

			UpdatePlayerLevel(LobbyManager.Instance.IsPreMatchActive ? (int)PlayerProperty.GetPlayerProperty("PL", owner) : GameControl.Instance.LobbyArenaControl.PlayerLevel);

			UpdatePostMatchInfo(owner, true);
		}

		/// <summary>
		/// Unlike the local player, the opponent's level is read from the "PL" property in every
		/// phase.
		/// </summary>
		void UpdateOpponentInfo(PhotonPlayer owner)
		{
			m_opponentName.text = string.IsNullOrEmpty(owner.name) ? "Unknown" : owner.name;

			int elo = (int)PlayerProperty.GetPlayerProperty("EL", owner);
			m_opponentTitle.text = ScriptLocalization.Get("Rating/" + elo.RatingToTitle());
			m_opponentLevel.text = ((int)PlayerProperty.GetPlayerProperty("PL", owner)).ToString();

			UpdatePostMatchInfo(owner, false);
		}

	}
}
