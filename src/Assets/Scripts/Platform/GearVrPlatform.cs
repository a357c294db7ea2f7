/*
 * Gear VR variant of the Oculus platform: reports no position tracking, starts a coordinated
 * launch (with voice chat to another room member when the room has at least two users), chooses
 * input by which controller is connected, and fetches friends after a one-second delay.
 */
namespace Assets.Scripts.Platform
{
	using UnityEngine;
	using Assets.Scripts.Enums;
	using Assets.Scripts.Interfaces;
	using Assets.Scripts.Network;
	using Assets.Scripts.WandsInput;
	using Assets.Scripts.Utils;
	using Oculus.Platform.Models;
	using Oculus.Platform;

	public class GearVrPlatform : OculusPlatform
	{
		public override PlatformType Type
		{
			get
			{
				return PlatformType.GearVr;
			}
		}

		public override bool AllowsPositionTracking
		{
			get
			{
				return false;
			}
		}

		public void LoadCoordinatedLaunch()
		{//met with at least 1 player, do the more complicated splaying
			// With fewer than two room users the launch goes ahead without voice chat.
			if (RoomUsersList.IsNullOrEmpty() || RoomUsersList.Count < 2)
			{
				(NetworkMain.Instance as NetworkMenu).CoordinateLaunch(CurrentRoomID.ToString());
			}
			else
			{
				// Takes the first user whose ID differs from the local one; if none does, 0 is
				// passed to ConnectVoip.
				ulong userID = 0;
				foreach (var item in RoomUsersList)
				{
					if (item.ID != UserUniqueID)
					{
						userID = item.ID;

						break;
					}
				}

				ConnectVoip(userID, true);

				(NetworkMain.Instance as NetworkMenu).CoordinateLaunch(CurrentRoomID.ToString());
			}
		}

		#region (Interface) IPlatformInput

		/// <summary>
		/// Initializes the activated input type.
		/// </summary>
		/// <returns>The input controller.</returns>
		public override IPlatformInput CreateInputController()
		{
			if (Application.isEditor)
			{
				m_inputController = new MouseInput();

				return m_inputController;
			}

			// Precedence: editor mouse, then a tracked remote in either hand, then a gamepad, then
			// touch input.
			if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote) ||
				OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote))
			{
				if (GameControl.Instance.ControlScheme == WandInput.Swipe ||
					EulaController.Instance != null)
				{
					m_inputController = new GearVrControllerInputSwipe();
				}
				else
				{
					m_inputController = new GearVrControllerInputPoint();
				}
			}
			else if (OVRInput.IsControllerConnected(OVRInput.Controller.Gamepad))
			{
				m_inputController = new OculusGamepadInput();
			}
			else
			{
				m_inputController = new GearVrTouchInput();
			}

			return m_inputController;
		}

		#endregion

		public override void GetLoggedInFriends()
		{
			if (Application.isEditor)
			{
				IsFriendsUpdated = true;
			}
			else
			{
				// Invoke calls the method by name, so renaming FetchFriends breaks this delayed
				// call without a compiler error.
				Invoke("FetchFriends", 1.0f);
			}
		}

		/// <summary>
		/// See base class.
		/// </summary>
		private void FetchFriends()
		{
			// Cleared before the request is sent; the editor path instead sets it to true at once.
			IsFriendsUpdated = false;
			Users.GetLoggedInUserFriends().OnComplete(GetFriendsCallback);
		}
	}
}
