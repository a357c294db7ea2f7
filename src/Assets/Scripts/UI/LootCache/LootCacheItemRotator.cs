/*
 * Floats a loot-cache item with two independent endless DOTween loops on its transform: a yaw
 * swing to ±_horizontalAngle degrees around the starting rotation and a bob to ±_verticalDistance
 * units around the starting position. StartLerping records the rest pose and starts both loops,
 * and each leg's OnComplete starts the opposite leg, so nothing here ends them. Every leg picks
 * its own duration uniformly in [duration − spread, duration + spread], so the two loops drift
 * apart over time.
 */
using UnityEngine;
using DG.Tweening;

namespace Assets.Scripts.UI.LootCache
{
    public class LootCacheItemRotator : MonoBehaviour
    {
        [Header("Vertical")]
        [Range(0,1)]
        [SerializeField]
        private float _verticalDistance;
        
        [SerializeField]
        private DG.Tweening.Ease _verticalEasing;
        
        [Range(1,20)]
        [SerializeField]
        private float _verticalDuration;
        
        [Range(0,1)]
        [SerializeField]
        private float _verticalDurationSpread;
        
        [Header("Horizontal")]
        [Range(0,89)]
        [SerializeField]
        private float _horizontalAngle;
        
        [SerializeField]
        private DG.Tweening.Ease _horizontalEasing;
        
        [Range(1,20)]
        [SerializeField]
        private float _horizontalDuration;
        
        [Range(0,1)]
        [SerializeField]
        private float _horizontalDurationSpread;

        private Vector3 _startRotation;
        private Vector3 _startPosition;

        public void StartLerping()
        {
            // The rest pose must be captured before the first tween moves the transform, since
            // every later target is computed from it.
            _startRotation = transform.eulerAngles;
            _startPosition = transform.position;
            LerpRight();
            LerpDown();
        }
        
        private void LerpRight()
        {
            // The first swing starts from the rest pose, so it covers half the angle of later
            // swings in a comparable time; duration 5 and spread 0.5 give each leg 4.5 to 5.5
            // seconds.
            transform.DORotate(_startRotation - Vector3.up * _horizontalAngle, Random.Range(_horizontalDuration - _horizontalDurationSpread, _horizontalDuration + _horizontalDurationSpread))
                .SetEase(_horizontalEasing)
                .OnComplete(LerpLeft);
        }

        private void LerpLeft()
        {
            transform.DORotate(_startRotation + Vector3.up * _horizontalAngle, Random.Range(_horizontalDuration - _horizontalDurationSpread, _horizontalDuration + _horizontalDurationSpread))
                .SetEase(_horizontalEasing)
                .OnComplete(LerpRight);
        }
        
        private void LerpDown()
        {
            transform.DOMove(_startPosition - Vector3.up * _verticalDistance, Random.Range(_verticalDuration - _verticalDurationSpread, _verticalDuration + _verticalDurationSpread))
                .SetEase(_verticalEasing)
                .OnComplete(LerpUp);
        }
        
        private void LerpUp()
        {
            transform.DOMove(_startPosition + Vector3.up * _verticalDistance, Random.Range(_verticalDuration - _verticalDurationSpread, _verticalDuration + _verticalDurationSpread))
                .SetEase(_verticalEasing)
                .OnComplete(LerpDown);
        }
    }
}
