/*
 * Each frame outside the editor, moves this object to the local rotation and position of the
 * connected Gear VR tracked remote, preferring the right-hand one, and leaves it unchanged when
 * neither is connected.
 */
using UnityEngine;

public class GearVRController : MonoBehaviour
{
	private OVRInput.Controller m_activeController;

	private void Update()
	{
		if (Application.isEditor)
		{
			return;
		}
		if (OVRInput.IsControllerConnected(OVRInput.Controller.RTrackedRemote))
		{
			m_activeController = OVRInput.Controller.RTrackedRemote;
		}
		else if (OVRInput.IsControllerConnected(OVRInput.Controller.LTrackedRemote))
		{
			m_activeController = OVRInput.Controller.LTrackedRemote;
		}
		else
		{
			return;
		}

		transform.localRotation = OVRInput.GetLocalControllerRotation(m_activeController);
		transform.localPosition = OVRInput.GetLocalControllerPosition(m_activeController);
	}
}
