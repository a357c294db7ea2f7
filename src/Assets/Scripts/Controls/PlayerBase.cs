/*
 * Gives player components lazy, cached access to the PlayerControl, PlayerMovement and PlayerAim
 * on the same GameObject, the main camera and its transform, and a WandController found among the
 * children. Each property looks its target up on first read and reuses the cached reference
 * afterwards; a lookup that returns null is simply retried on the next read. PlayerMask combines
 * the "Player", "Player1" and "Player2" layers into one mask.
 */
using UnityEngine;

public abstract class PlayerBase : MonoBehaviour
{
	private PlayerControl m_controller;
	private PlayerMovement m_movement;
	private PlayerAim m_aim;

	private Camera m_camera;
	private Transform m_cameraTf;
	private WandController m_wand;

	public static LayerMask PlayerMask
	{
		get
		{
			return (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Player1")) | (1 << LayerMask.NameToLayer("Player2"));
		}
	}

	public PlayerControl Player
	{
		get
		{
			if (m_controller == null)
			{
				m_controller = GetComponent<PlayerControl>();
			}
			return m_controller;
		}
	}

	public PlayerMovement Movement
	{
		get
		{
			if (m_movement == null)
			{
				m_movement = GetComponent<PlayerMovement>();
			}
			return m_movement;
		}
	}

	public PlayerAim Aim
	{
		get
		{
			if (m_aim == null)
			{
				m_aim = GetComponent<PlayerAim>();
			}
			return m_aim;
		}
	}

	public Transform CameraRig
	{
		get
		{
			if (m_cameraTf == null)
			{ // HMD transform
				// Depends on Cam, so the rig is the transform of Camera.main.
				m_cameraTf = Cam.transform;
			}
			return m_cameraTf;
		}
	}

	public Ray RotationRay
	{
		get
		{
			Vector3 forward = CameraRig.forward;
			// Zeroing y keeps the ray horizontal, following only the head's yaw; the direction is
			// not normalized.
			forward.y = 0;
			return new Ray(CameraRig.position, forward);
		}
	}

	public Camera Cam
	{
		get
		{
			if (m_camera == null)
			{
				m_camera = Camera.main;
			}
			return m_camera;
		}
	}

	public WandController Wand
	{
		get
		{
			if (m_wand == null)
			{
				m_wand = gameObject.GetComponentInChildren<WandController>();
			}
			return m_wand;
		}
	}
}
