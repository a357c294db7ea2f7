/*
 * Poses a networked avatar rig through a VRIK solver and an Animator. Callers store the offset,
 * head and hand poses they want through the Update*TargetTransform setters. UpdateMovement or
 * UpdateTwinMovement then eases the IK transforms toward those stored targets on each call, so
 * targets must be written before the per-frame update reads them. MovementStart prepares a dummy
 * for its owner: it reads the owner's synced tracking and aim properties, finds the HeadIK,
 * RHandIK and LHandIK children, enables IK and shows the renderers. MirrorDummy poses the rig as a
 * mirror image, and SetDead hands it to the Animator's dead state.
 */
using System.Collections.Generic;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.Utils;
using RootMotion.FinalIK;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Player
{
	public class DummyMovement : MonoBehaviour
	{
		/// <summary>
		/// Multiplied by Time.deltaTime to give each frame's blend fraction. At 60 fps that is
		/// about 0.0167 × 16 ≈ 0.27, so a pose closes roughly a quarter of its remaining gap per
		/// frame. Below 16 fps the fraction passes 1, Unity's Lerp clamps it, and the pose snaps
		/// straight to the target.
		/// </summary>
		private const float LerpSpeed = 16.0f;

		public bool RenderersEnabled { get; private set; } = true;

		[SerializeField, Range(0.0f,1.0f)]
		private float m_maxHandWeight = 1.0f;
		[SerializeField]
		private float m_rotationShuffleSpeed = 0.05f;

		private float m_forward;
		private float m_right;
		/// <summary>
		/// Set on the first AssignSolverTargets call, so arm targets and mirror parenting are
		/// applied once per instance.
		/// </summary>
		private bool m_solverTargetsAquired;
		/// <summary>
		/// When true, SetIkEnabled switches the Animator off so that tracked IK alone drives the
		/// body.
		/// </summary>
		protected bool m_positionalTrackingEnabled;

		// Transforms
		private Quaternion m_rightHandTargetRot = Quaternion.identity;
		private Quaternion m_leftHandTargetRot = Quaternion.identity;
		private Quaternion m_headTargetRot = Quaternion.identity;
		/// <summary>
		/// These rotations and the matching hand Pos fields hold the eased hand poses.
		/// UpdateHandIkTransforms copies them onto the IK transforms.
		/// </summary>
		private Quaternion m_rightHandRot = Quaternion.identity;
		private Quaternion m_leftHandRot = Quaternion.identity;
		private Quaternion m_offsetRot = Quaternion.identity;
		private Vector3 m_rightHandTargetPos;
		private Vector3 m_leftHandTargetPos;
		private Vector3 m_headTargetPos;
		private Vector3 m_rightHandPos;
		private Vector3 m_leftHandPos;
		private Vector3 m_offsetPos;

		private bool m_handAnimation;
		private VRIK m_vrIk;
		private Transform m_rightHandIk;
		private Transform m_leftHandIk;
		private Transform m_body;
		private List<Renderer> m_renderers;
		private Animator m_animator;

		public VRIK VrIk
		{
			get
			{
				if (m_vrIk == null)
				{
					// The true argument also searches inactive children, so the solver is found
					// even while its object is disabled.
					m_vrIk = GetComponentInChildren<VRIK>(true);
				}
				return m_vrIk;
			}
		}

		public Animator Animator
		{
			get
			{
				if (m_animator == null)
				{
					m_animator = GetComponentInChildren<Animator>(true);
				}
				return m_animator;
			}
		}

		public Transform HeadIk { get; private set; }

		public Transform Body
		{
			get
			{
				if(m_body == null)
				{
					m_body = transform.RetrieveChild("Body");
				}
				return m_body;
			}
		}

		public bool IsDead { get; private set; }

		private void OnEnable()
		{
			// Outside the workshop there is no local player to read from, so both flags keep their
			// values until MovementStart sets them.
			if(PlayerControl.InstanceInWorkshop == null)
			{
				return;
			}

			m_positionalTrackingEnabled = GameControl.Instance.Platform.AllowsPositionTracking;
			m_handAnimation = PlayerControl.InstanceInWorkshop.Aim.AimInput.ContainsFlag(AimInput.Hand);
		}

		public virtual void MovementStart(PhotonPlayer owner)
		{
			// Reads the owner's synced properties. "P1" becomes the positional-tracking flag, and
			// "P0", cast through int, becomes the AimInput flags whose Hand bit decides hand
			// animation.
			m_positionalTrackingEnabled = (bool)PlayerProperty.GetPlayerProperty("P1", owner);
			FetchReferences();
			var aimInput = (AimInput)(int)PlayerProperty.GetPlayerProperty("P0", owner);
			m_handAnimation = aimInput.ContainsFlag(AimInput.Hand);

			// Solver targets are assigned only when hand animation is on and the solver was
			// already enabled before the SetIkEnabled(true) call below.
			if (m_handAnimation && GetIkEnabled())
			{
				AssignSolverTargets();
			}

			SetIkEnabled(true);
			FetchRenderers();
			SetRenderersEnabled(true);
		}

		public bool GetIkEnabled()
		{
			// Returns false when no VRIK exists anywhere under this object.
			return VrIk?.enabled ?? false;
		}

		public void SetIkWeight(float weight)
		{
			if(VrIk == null)
			{
				return;
			}

			VrIk.solver.SetIKPositionWeight(weight);
		}

		private void SetHandIkWeight(float weight)
		{
			if(VrIk == null)
			{
				return;
			}

			// A weight of 0 leaves the arms unaffected by their IK targets; 1 makes them follow
			// those targets fully.
			VrIk.solver.leftArm.positionWeight = weight;
			VrIk.solver.leftArm.rotationWeight = weight;
			VrIk.solver.rightArm.positionWeight = weight;
			VrIk.solver.rightArm.rotationWeight = weight;

		}

		public virtual void SetIkEnabled(bool enable)
		{
			if(VrIk == null)
			{
				return;
			}

			VrIk.enabled = enable;
			if (enable)
			{
				SetIkWeight(1.0f);
				// With positional tracking the Animator is switched off; without it the Animator
				// keeps running alongside IK.
				SetAnimatorActive(!m_positionalTrackingEnabled);
				SetHandIkWeight(m_handAnimation ? 1.0f : 0f);

			}
			else
			{
				// Disabling IK hands the whole rig back to the Animator, which SetDead relies on
				// for its dead animation.
				SetAnimatorActive(true);
			}
		}

		public void SetAnimatorActive(bool enable)
		{
			if(Animator == null)
			{
				return;
			}

			Animator.enabled = enable;
		}

		public void AssignSolverTargets()
		{
			if(m_solverTargetsAquired)
			{
				return;
			}

			m_solverTargetsAquired = true;
			// A null HeadIk shows that FetchReferences has not run yet. The arm targets below need
			// the hand transforms that it sets.
			if (HeadIk == null)
			{
				FetchReferences();
			}
			VrIk.solver.leftArm.target = m_leftHandIk;
			VrIk.solver.rightArm.target = m_rightHandIk;
			// Without a Mirror only the arm targets are set. Because the flag is already true, a
			// later call will not retry the parenting below.
			if (Mirror.Instance == null)
			{
				return;
			}
			// Each IK transform is parented to the mirror's matching dummy anchor and zeroed, so
			// MirrorDummy can move it by moving that parent.
			HeadIk.SetParent(Mirror.Instance.m_dummyHead);
			HeadIk.localPosition = Vector3.zero;
			m_leftHandIk.SetParent(Mirror.Instance.m_dummyLeftHand);
			m_leftHandIk.localPosition = Vector3.zero;
			m_rightHandIk.SetParent(Mirror.Instance.m_dummyRightHand);
			m_rightHandIk.localPosition = Vector3.zero;
		}

		private void FetchReferences()
		{
			HeadIk = transform.RetrieveChild("HeadIK");
			m_rightHandIk = transform.RetrieveChild("RHandIK");
			m_leftHandIk = transform.RetrieveChild("LHandIK");
		}

		public void MirrorDummy(Vector3 headPos, Quaternion headRot, Transform leftHand, Transform rightHand)
		{
			// Negating z reflects the head across the mirror plane. Height is clamped to 1.1–1.55,
			// so a head at y 1.8 is placed at 1.55 and one at 0.9 at 1.1.
			headPos.z *= -1.0f;
			headPos.y = Mathf.Clamp(headPos.y, 1.1f, 1.55f);
			HeadIk.parent.localPosition = headPos;
			// Pitch and yaw are negated while roll is kept, so a head turned left appears turned
			// right.
			headRot = Quaternion.Euler(-headRot.eulerAngles.x, -headRot.eulerAngles.y, headRot.eulerAngles.z);
			HeadIk.localRotation = headRot;

			// Left and right are swapped, as in a reflection: the given left hand drives the
			// dummy's right-hand target.
			var rightHandTargetPos = leftHand.localPosition;
			rightHandTargetPos.z *= -1.0f;
			m_rightHandIk.parent.localPosition = rightHandTargetPos;
			m_rightHandIk.localRotation = leftHand.localRotation;

			var leftHandTargetPos = rightHand.localPosition;
			leftHandTargetPos.z *= -1.0f;
			m_leftHandIk.parent.localPosition = leftHandTargetPos;
			m_leftHandIk.localRotation = rightHand.localRotation;
		}

		public void SetDead(bool dead)
		{
			// Repeated calls with the same state return early, so IK and the Animator are not
			// reset each time.
			if (IsDead == dead)
			{
				return;
			}

			IsDead = dead;
			SetIkEnabled(!dead);
			// mirrorPose is cleared whether dying or reviving, and then dead is set to match.
			Animator?.SetBool("mirrorPose", false);
			Animator?.SetBool("dead", dead);
			HeadIk?.gameObject.SetActive(!dead);
		}

		public void UpdateHeadIkTargetTransform(Vector3 cameraPos, Quaternion cameraRot)
		{
			m_headTargetPos = cameraPos;
			m_headTargetRot = cameraRot;
		}

		private void UpdateHeadIkTransform()
		{
			if (HeadIk == null)
			{
				return;
			}
			// The parent's local position is subtracted from the target. HeadIk's local offset
			// plus its parent's position then approaches the given camera position.
			HeadIk.localPosition = Vector3.Lerp(HeadIk.localPosition, m_headTargetPos - HeadIk.parent.localPosition, Time.deltaTime * LerpSpeed);

			// A rotation target that fails IsValid leaves the current head rotation unchanged.
			if (m_headTargetRot.IsValid())
			{
				HeadIk.localRotation = Quaternion.Lerp(HeadIk.localRotation, m_headTargetRot, Time.deltaTime * LerpSpeed);
			}  
		}

		public virtual void UpdateTwinMovement(Wielder wielder)
		{
			// All targets are stored first and then applied, so the blends move toward this call's
			// wielder pose. UpdateMovement performs only the apply half and uses targets set
			// elsewhere.
			UpdateOffsetTargetTransform(wielder.DummyOffsetPos, wielder.DummyOffsetRot);
			UpdateHeadIkTargetTransform(wielder.DummyHeadPos, wielder.DummyHeadRot);
			UpdateHandTargetTransforms(wielder.RightHandPos, wielder.LeftHandPos, wielder.RightHandRot, wielder.LeftHandRot);

			UpdateHeadIkTransform();
			UpdateOffsetTransform();
			// Hands are eased only when the wielder syncs them; otherwise the hand IK transforms
			// stay where they were.
			if (wielder.SyncHands)
			{
				UpdateHandTransforms();
				UpdateHandIkTransforms();
			}
		}

		private void FetchRenderers()
		{
			m_renderers = new List<Renderer>(GetComponentsInChildren<Renderer>());
		}

		public void SetRenderersEnabled(bool enable)
		{
			// A null or empty cache triggers one refetch. If the rig still has no renderers,
			// RenderersEnabled is left unchanged.
			if (m_renderers.IsNullOrEmpty())
			{
				FetchRenderers();
				if (m_renderers.IsNullOrEmpty())
				{
					return;
				}
			}

			for (var i = 0; i < m_renderers.Count; i++)
			{
				// Destroyed renderers are dropped, and i steps back so the element that shifted
				// into this slot is still visited.
				if (m_renderers[i] == null)
				{
					m_renderers.Remove(m_renderers[i]);
					i--;
					continue;
				}
				m_renderers[i].enabled = enable;
			}
			RenderersEnabled = enable;
		}

		public virtual void UpdateMovement(Wielder wielder)
		{
			// A dead dummy, or a call without a wielder, leaves the pose frozen.
			if(IsDead || wielder == null)
			{
				return;
			}

			UpdateHeadIkTransform();
			UpdateOffsetTransform();
			if (wielder.SyncHands)
			{
				UpdateHandTransforms();
				UpdateHandIkTransforms();
			}
		}

		private void UpdateOffsetTransform()
		{
			// The offset is applied at once, not eased like the head and hands.
			transform.localPosition = m_offsetPos;
			transform.localRotation = m_offsetRot;
		}

		public void UpdateHandTargetTransforms(Vector3 rightPos, Vector3 leftPos, Quaternion rightRot, Quaternion leftRot)
		{
			m_rightHandTargetPos = rightPos;
			m_leftHandTargetPos = leftPos;
			m_rightHandTargetRot = rightRot;
			m_leftHandTargetRot = leftRot;
		}

		public void UpdateOffsetTargetTransform(Vector3 offsetPos, Quaternion offsetRot)
		{
			m_offsetPos = offsetPos;
			m_offsetRot = offsetRot;
		}

		private void UpdateHandTransforms()
		{
			// Hand positions ease on every call, while rotations ease only toward targets that
			// pass IsValid.
			m_rightHandPos = Vector3.Lerp(m_rightHandPos, m_rightHandTargetPos, Time.deltaTime * LerpSpeed);
			m_leftHandPos = Vector3.Lerp(m_leftHandPos, m_leftHandTargetPos, Time.deltaTime * LerpSpeed);

			if (m_rightHandTargetRot.IsValid())
			{
				m_rightHandRot = Quaternion.Lerp(m_rightHandRot, m_rightHandTargetRot, Time.deltaTime * LerpSpeed);
			}

			if (m_leftHandTargetRot.IsValid())
			{
				m_leftHandRot = Quaternion.Lerp(m_leftHandRot, m_leftHandTargetRot, Time.deltaTime * LerpSpeed);
			}
		}

		private void UpdateHandIkTransforms()
		{
			if(m_rightHandIk == null || m_leftHandIk == null)
			{
				return;
			}
			// Copies the eased poses onto the hand IK transforms, which AssignSolverTargets made
			// the arm solver targets.
			m_rightHandIk.localPosition = m_rightHandPos;
			m_leftHandIk.localPosition = m_leftHandPos;

			m_rightHandIk.localRotation = m_rightHandRot;
			m_leftHandIk.localRotation = m_leftHandRot;
		}

		public void ResetPlayerBody()
		{
			if (Body == null)
			{
				return;
			}

			// Only a body that has sunk more than 0.1 below its parent is snapped back. For
			// example, y = −0.3 resets to zero, while y = −0.05 is left alone.
			if (Body.localPosition.y < -0.1f)
			{
				Body.localPosition = Vector3.zero;
			}
		}
	}
}
