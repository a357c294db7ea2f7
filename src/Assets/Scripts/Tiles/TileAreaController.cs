/*
 * Tests whether a position lies within a tile's footprint on the XZ plane, as a square or circle
 * of half-size 1, and projects positions onto that footprint's edge. It also fades the camera's
 * post-processing saturation and contrast together with the SoundManager equalizer frequency.
 * ActivateGrayscale eases toward the desaturated outside values, DeactivateGrayscale eases back
 * toward the inside values, and ResetGrayscale snaps to the inside values at once. Only one fade
 * coroutine is tracked, and each of these calls stops the previous fade first. Instance returns an
 * existing controller in the scene or creates one on a new GameObject.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Spells;
using System.Collections;
using UnityEngine;
using UnityEngine.PostProcessing;

namespace Assets.Scripts.Tiles
{
    public class TileAreaController : MonoBehaviour
    {
        private static TileAreaController sm_instance;

        #region Saturation and Contrast Target Values
        /// <summary>
        /// Inside the area the picture keeps full saturation with slightly lowered contrast.
        /// Outside, saturation drops to 0 (grayscale) and contrast rises to 1.4.
        /// </summary>
        private const float SaturationTargetInside = 1f;
        private const float SaturationTargetOutside = 0f;
        private const float ContrastTargetInside = 0.9f;
        private const float ContrastTargetOutside = 1.4f;

        //These are lower because we use the eq frequency to increase the wobble intensity.
        private const float FrequencyInside = 1f;
        private const float FrequencyOutside = 0.1f;

        private const float LerpSpeedInside = 8f; //Leaving the grayscale area faster than entering it.
        private const float LerpSpeedOutside = 6f;

        /// <summary>
        /// Holds the running fade. ResetGrayscale clears it, while the two fade starters overwrite
        /// it.
        /// </summary>
        private Coroutine m_currentCoroutine;
        #endregion

        #region INSPECTOR VARIABLES
        /// <summary>
        /// Any AreaType other than Square or Circle makes every position count as inside, and
        /// projection returns it unchanged.
        /// </summary>
        [SerializeField]
        private TileAreaType AreaType = TileAreaType.Circle;
        #endregion

        #region CONSTS
        /// <summary>
        /// With a half-size of 1, the square spans 1 unit each way from the center, and the circle
        /// has radius 1 (squared radius 1).
        /// </summary>
        private const float TileSize = 2f;
        private const float HalfTileSize = 1f;
        private const float HalfTileSizeSqr = HalfTileSize * HalfTileSize;
        #endregion

        public static TileAreaController Instance
        {
            get
            {
                if (sm_instance == null)
                {
                    sm_instance = FindObjectOfType<TileAreaController>();
                    if (sm_instance == null)
                    {
                        sm_instance = new GameObject("TileAreaController", typeof(TileAreaController)).GetComponent<TileAreaController>();
                    }
                }

                return sm_instance;
            }
        }

        public bool IsInsideTileArea(Vector3 currentPosition, Tile currentTile)
        {
            switch (AreaType)
            {
                case TileAreaType.Square:
                    return IsInsideSquare(currentPosition, currentTile);
                case TileAreaType.Circle:
                    return IsInsideCircle(currentPosition, currentTile);
            }

            return true;
        }

        /// <summary>
        /// Height is ignored. For example, an offset of (0.8, 5, -1) has |x| ≤ 1 and |z| ≤ 1, so it
        /// counts as inside.
        /// </summary>
        private bool IsInsideSquare(Vector3 currentPosition, Tile currentTile)
        {
            Vector3 directionToCenter = currentPosition - currentTile.transform.position;
            directionToCenter.y = 0;
            return (Mathf.Abs(directionToCenter.x) <= HalfTileSize && Mathf.Abs(directionToCenter.z) <= HalfTileSize);
        }

        /// <summary>
        /// Compares squared lengths to skip a square root. An offset of (0.8, 0, 0.8) gives 1.28
        /// &gt; 1, so it is outside the circle though inside the square.
        /// </summary>
        private bool IsInsideCircle(Vector3 currentPosition, Tile currentTile)
        {
            Vector3 directionToCenter = currentPosition - currentTile.transform.position;
            directionToCenter.y = 0;
            return (directionToCenter.sqrMagnitude <= HalfTileSizeSqr);
        }

        public Vector3 GetPositionInsideTileArea(Vector3 currentPosition, Vector3 tileCenter)
        {
            switch (AreaType)
            {
                case TileAreaType.Square:
                    return GetPositionInsideSquare(currentPosition, tileCenter);
                case TileAreaType.Circle:
                    return GetPositionInsideCircle(currentPosition, tileCenter);
            }

            return currentPosition;
        }

        /// <summary>
        /// Returns the point on the circle's edge in the direction of currentPosition, keeping its
        /// height. For example, with the center at the origin and a position of (3, 2, 4), the
        /// direction becomes (0.6, 0, 0.8) and the result is (0.6, 2, 0.8). A position directly
        /// above the center normalizes to zero and yields the center.
        /// </summary>
        private Vector3 GetPositionInsideCircle(Vector3 currentPosition, Vector3 tileCenter)
        {
            Vector3 directionToCenter = currentPosition - tileCenter;
            directionToCenter.y = 0;
            directionToCenter.Normalize();
            directionToCenter *= HalfTileSize;
            directionToCenter += tileCenter;
            directionToCenter.y = currentPosition.y;
            return directionToCenter;
        }

        /// <summary>
        /// Dividing the unit direction by its larger absolute component turns that component into
        /// ±1, which lands on the square's edge. For example, (3, 0, 1) normalizes to about (0.949,
        /// 0, 0.316), and dividing by 0.949 gives an offset of (1, 0, 0.333).
        /// </summary>
        private static Vector3 GetPositionInsideSquare(Vector3 currentPosition, Vector3 tileCenter)
        {
            Vector3 newPosition = currentPosition - tileCenter;
            newPosition.y = 0;
            newPosition.Normalize();
            var max = Mathf.Max(Mathf.Abs(newPosition.x), Mathf.Abs(newPosition.z));
            newPosition = tileCenter + new Vector3(newPosition.x / max * HalfTileSize, 0, newPosition.z / max * HalfTileSize);
            newPosition.y = currentPosition.y;
            return newPosition;
        }

        /// <summary>
        /// Snaps to the inside values with no fade. It returns silently without a camera, a
        /// PostProcessingBehaviour or a profile, and sets the equalizer only when SoundManager
        /// exists.
        /// </summary>
        public void ResetGrayscale(Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            PostProcessingBehaviour camGrade = camera.GetComponent<PostProcessingBehaviour>();
            if (camGrade == null)
            {
                return;
            }

            PostProcessingProfile profile = camGrade.profile;
            if (profile == null)
            {
                return;
            }

            if (m_currentCoroutine != null)
            {
                StopCoroutine(m_currentCoroutine);
                m_currentCoroutine = null;
            }

            SetSaturationAndContrast(profile, SaturationTargetInside, ContrastTargetInside);

            if (SoundManager.Instance == null)
            {
                return;
            }

            SoundManager.Instance.SetEquilizerFrequency(FrequencyInside);
        }

        /// <summary>
        /// Fades to the outside values at speed 6.
        /// </summary>
        public void ActivateGrayscale(Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            PostProcessingBehaviour camGrade = camera.GetComponent<PostProcessingBehaviour>();
            if (camGrade == null)
            {
                return;
            }

            PostProcessingProfile profile = camGrade.profile;
            if (profile == null)
            {
                return;
            }

            if (m_currentCoroutine != null)
            {
                StopCoroutine(m_currentCoroutine);
            }
            m_currentCoroutine = StartCoroutine(ChangeEffect(profile, SaturationTargetOutside, ContrastTargetOutside, FrequencyOutside, LerpSpeedOutside));
        }

        /// <summary>
        /// Fades back to the inside values at the faster speed of 8.
        /// </summary>
        public void DeactivateGrayscale(Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            PostProcessingBehaviour camGrade = camera.GetComponent<PostProcessingBehaviour>();
            if (camGrade == null)
            {
                return;
            }

            PostProcessingProfile profile = camGrade.profile;
            if (profile == null)
            {
                return;
            }

            if (m_currentCoroutine != null)
            {
                StopCoroutine(m_currentCoroutine);
            }
            m_currentCoroutine = StartCoroutine(ChangeEffect(profile, SaturationTargetInside, ContrastTargetInside, FrequencyInside, LerpSpeedInside));
        }

        /// <summary>
        /// Each frame closes a share of the remaining gap equal to deltaTime × lerpSpeed. At 60 fps
        /// and speed 6 that share is 0.1, so saturation goes 1, 0.9, 0.81 and so on. The loop ends
        /// when all three values are approximately at their targets, and they are then set exactly.
        /// SoundManager.Instance is used on every step without a null check, so it must exist while
        /// the fade runs.
        /// </summary>
        private IEnumerator ChangeEffect(PostProcessingProfile profile, float saturationTarget, float contrastTarget, float frequencyTarget, float lerpSpeed)
        {
            ColorGradingModel.BasicSettings basicSettings = profile.colorGrading.settings.basic;
            float saturation = basicSettings.saturation;
            float contrast = basicSettings.contrast;
            float frequency = SoundManager.Instance.GetEqualizerFrequency();
            while (!Mathf.Approximately(saturation, saturationTarget) || !Mathf.Approximately(contrast, contrastTarget) || !Mathf.Approximately(frequency, frequencyTarget))
            {
                // Mathf.Lerp clamps its factor to 1, so a frame lasting 1/6 s or longer at speed 6
                // reaches the target in a single step.
                saturation = Mathf.Lerp(saturation, saturationTarget, Time.deltaTime * lerpSpeed);
                contrast = Mathf.Lerp(contrast, contrastTarget, Time.deltaTime * lerpSpeed);
                frequency = Mathf.Lerp(frequency, frequencyTarget, Time.deltaTime * lerpSpeed);
                SetSaturationAndContrast(profile, saturation, contrast);
                SoundManager.Instance.SetEquilizerFrequency(frequency);
                yield return null;
            }

            SetSaturationAndContrast(profile, saturationTarget, contrastTarget);
            SoundManager.Instance.SetEquilizerFrequency(frequencyTarget);
        }

        private void SetSaturationAndContrast(PostProcessingProfile profile, float saturationTarget, float contrastTarget)
        {
            // The settings are read as a copy, edited, and assigned back, because the change has
            // no effect until that assignment.
            ColorGradingModel.Settings settings = profile.colorGrading.settings;
            settings.basic.saturation = saturationTarget;
            settings.basic.contrast = contrastTarget;
            profile.colorGrading.settings = settings;
        }
    }
}
