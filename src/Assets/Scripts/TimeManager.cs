/*
 * Derives shared timings from the Photon server clock minus start stamps that the master client
 * stores as room properties: L3 marks when room time began and L2 when the match began, so every
 * client computes the same elapsed time. Offline, match time is a local counter advanced by
 * UpdateOfflineMatchTime, and room time falls back to Unity's Time.time.
 */
using System.Collections;
using Assets.Scripts.Network;
using ExitGames.Client.Photon;
using Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Assets.Scripts
{
	[RequireComponent(typeof(PhotonView))]
	public class TimeManager : PunSingleton<TimeManager>
	{
		#region Private Fields

		private double m_matchStartTime;
		private float m_currentMatchTime = 0;

		#endregion

		#region Public Properties

		public float CurrentMatchTime
		{
			get
			{
				if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey("L2"))
				{
					// With L2 at 100 and server time 130, this returns 30. CurrentMatchTimeRaw
					// returns the same value as a double, but falls back to 0 instead of the
					// offline counter.
					return (float)(PhotonNetwork.time - (double)PhotonNetwork.room.customProperties["L2"]);
				}
				
				return m_currentMatchTime;
			}
		}

		public double CurrentMatchTimeRaw
		{
			get 
			{
				if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey("L2"))
				{
					return (PhotonNetwork.time - (double)PhotonNetwork.room.customProperties["L2"]);
				}
				
				return 0;
			}
		}

		public float CurrentRoomTime
		{
			get
			{
				if (PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey("L3"))
				{
					return (float)(PhotonNetwork.time - (double)PhotonNetwork.room.customProperties["L3"]);
				}

				return Time.time;
			}
		}

		#endregion

		#region Lifecycle Methods

		private void OnDisable()
		{
			StopAllCoroutines();
		}

		private void Awake()
		{
			ResetRoomTime();
		}

		#endregion

		/// <summary>
		/// Update the timer.
		/// </summary>
		// NOTE: Only call this method ever frame when in an Offline Match!
		public void UpdateOfflineMatchTime()
		{
			m_currentMatchTime += Time.deltaTime;
		}

		public float GetMatchEndTime()
		{
			// The cast requires a float stored under L1, which SetMatchEndTime writes.
			return (float)RoomProperty.GetRoomProperty("L1");
		}

		/// <summary>
		/// Sets the time for the end of the match as the local match time. 
		/// </summary>
		public void SetMatchEndTime()
		{
			RoomProperty.SetRoomProperty("L1", CurrentMatchTime);
		}

		/// <summary>
		/// Resets the master client's room time.
		/// </summary>
		private void ResetRoomTime()
		{
			if(PhotonNetwork.isMasterClient)
			{
				StopAllCoroutines();
				StartCoroutine(ResetTime());
			}
		}

		private IEnumerator ResetTime()
		{
			// Waits each frame until the client is in a room and the server clock has a value.
			while (!PhotonNetwork.inRoom || PhotonNetwork.time == 0)
			{
				yield return null;
			}

			// Set the room's match time to the server time.
			if (PhotonNetwork.time > 0.0001f)
			{
				m_matchStartTime = PhotonNetwork.time;
				Hashtable roomProperties = new Hashtable
				{
					{ "L3", m_matchStartTime }
				};
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}

		public void RecalculateMatchTime(double newTime)
		{
			if (!NetworkUtils.ConnectedToGame)
			{
				m_currentMatchTime += (float)newTime;
				return;
			}

			if (PhotonNetwork.isMasterClient && PhotonNetwork.time > 0.0001f)
			{
				if (PhotonNetwork.room.customProperties.ContainsKey("L2"))
				{
					m_matchStartTime = (double)PhotonNetwork.room.customProperties["L2"];
				}
				// Online, shifting the stored start forward shortens elapsed time: a start of 100
				// plus 5 gives 105, so at server time 130 the match reads 25 instead of 30.
				// Offline, the same value is added to the counter instead.
				m_matchStartTime += newTime;
				Hashtable roomProperties = new Hashtable
				{
					{ "L2", m_matchStartTime }
				};
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}

		public void ResetMatchTime()
		{
			if (!NetworkUtils.ConnectedToGame)
			{
				m_currentMatchTime = 0;
				return;
			}

			// Only the master rewrites L2; other clients keep reading the stamp it stores.
			if (PhotonNetwork.isMasterClient && PhotonNetwork.time > 0.0001f)
			{
				m_matchStartTime = PhotonNetwork.time;
				Hashtable roomProperties = new Hashtable
				{
					{ "L2", m_matchStartTime }
				};
				PhotonNetwork.room.SetCustomProperties(roomProperties);
			}
		}

	}
}
