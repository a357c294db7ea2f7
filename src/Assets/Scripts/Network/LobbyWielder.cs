/*
 * Networked lobby player: it streams head and offset poses, plus hand poses when SyncHands is set,
 * through Photon and then moves the remote dummy. Each frame it drives either the local player's
 * transforms or the dummy's movement.
 */
using UnityEngine;

namespace Assets.Scripts.Network
{
	public class LobbyWielder : Wielder
	{
		protected override void SerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			// Writer and reader must use the same order and the same SyncHands value, or every
			// later ReceiveNext cast reads the wrong field.
			if(stream.isWriting)
			{
				stream.SendNext(DummyHeadRot);
				stream.SendNext(DummyHeadPos);
				stream.SendNext(DummyOffsetPos);
				stream.SendNext(DummyOffsetRot);
				
				if (SyncHands)
				{
					stream.SendNext(RightHandPos);
					stream.SendNext(LeftHandPos);
					stream.SendNext(RightHandRot);
					stream.SendNext(LeftHandRot);
				}
			}
			else
			{
				DummyHeadRot = (Quaternion)stream.ReceiveNext();
				DummyHeadPos = (Vector3)stream.ReceiveNext();
				DummyOffsetPos = (Vector3)stream.ReceiveNext();
				DummyOffsetRot = (Quaternion)stream.ReceiveNext();
				
				if (SyncHands)
				{
					RightHandPos = (Vector3)stream.ReceiveNext();
					LeftHandPos = (Vector3)stream.ReceiveNext();
					RightHandRot = (Quaternion)stream.ReceiveNext();
					LeftHandRot = (Quaternion)stream.ReceiveNext();
				}
				
				NetworkSyncDummyTransforms();
			}
		}
		
		protected override void Start()
		{
			if (!m_instantiated)
				SpawnPlayerControl(true);

			PlayerManager.Instance.AddWielder(this);

			// A zero or negative mana regeneration speed falls back to 8.
			if (m_manaRegSpeed <= 0f)
				m_manaRegSpeed = 8f;
		}
		
		public override void SpawnPlayerControl(bool locally)
		{
			SpawnPawn(false);
		}
		
		protected override void Update()
		{
			if(IsPaused)
				return;
			
			if (Player != null)
			{
				UpdatePlayerTransforms();
			}
			else if (Dummy != null)
			{
				Dummy.Movement.UpdateMovement(this);
			}
		}
	}
}
