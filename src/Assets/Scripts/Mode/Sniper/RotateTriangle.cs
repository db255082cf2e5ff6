/*
 * Aims a ball launcher at the mouse and fires balls on click. Each frame Update rotates the object
 * from the mouse's world x. When a ready ball exists and the left button is pressed, ShotStart
 * releases it along that angle and notifies SniperMain, and after shotInterval seconds ShotReady
 * spawns the next ball under _shorParent.
 */
using UnityEngine;
using DG.Tweening;

namespace ALDAREX
{
    /// <summary>
    /// サンダーボールの発射台
    /// </summary>
    public class RotateTriangle : MonoBehaviour
    {
        [SerializeField] GameObject _ballPrefab;
        [SerializeField] Transform _shorParent;

        [SerializeField]
        private float _shotInterval = 2f;

        /// <summary>
        /// 玉発射からのインターバルの規定値
        /// </summary>
        public float defaultInterval => _shotInterval;

        /// <summary>
        /// 玉発射からのインターバル
        /// </summary>
        public float shotInterval { get; set; }
        
        /// <summary>
        /// 発射を通知するゲーム本体
        /// </summary>
        [SerializeField] private SniperMain _main;
        private GameObject _ball;

        /// <summary>
        /// 発射待ちの玉のコントローラ
        /// </summary>
        private ThunderBallController _tbc;

        [SerializeField, TooltipAttribute("最大角度(ラジアン)")]
        private float _maxAngle = 1.0f;

        private float _angle;

        /// <summary>
        /// 玉を一時停止させるかどうか
        /// </summary>
        private bool _pause;

        /// <summary>
        /// 一時停止状態を返す
        /// </summary>
        public bool isPause { get=>_pause;set=>_pause=value; }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            // shotInterval can be changed from outside and starts at the serialized value.
            shotInterval = defaultInterval;
            // 玉の準備
            ShotReady();
        }

        void Update()
        {
            // The mouse's world x is halved, clamped to ±_maxAngle and scaled by -75 into degrees:
            // x 1 gives 0.5 and an angle of -37.5, and with _maxAngle 1 the angle stays within
            // ±75.
            var diff = Mathf.Clamp(Camera.main.ScreenToWorldPoint(Input.mousePosition).x/2f, -_maxAngle, _maxAngle);
            _angle = -diff * 75;
            transform.eulerAngles = new Vector3(0f, 0f, _angle);

            // Aiming continues while paused; only firing is blocked.
            if (isPause) return;

            if (_tbc&&_tbc.isActionReady && Input.GetMouseButtonDown(0))
                ShotStart();
        }

        /// <summary>
        /// 玉を撃つための準備
        /// </summary>
        private void ShotReady()
        {
            // Does nothing while a ball is already waiting or no prefab is set.
            if (_ball != null || _ballPrefab == null)
            {
                return;
            }
            _ball = Instantiate(_ballPrefab, _shorParent);
            _tbc = _ball.GetComponent<ThunderBallController>();
        }

        /// <summary>
        /// 玉を撃つ
        /// </summary>
        private void ShotStart()
        {
            // Detaching keeps the ball's world position while the launcher goes on rotating.
            _ball.transform.SetParent(null, true);
            // The ball moves at speed 7.5 along the launcher's current up direction.
            _tbc.direction = Quaternion.Euler(0f, 0f, _angle) * Vector2.up * 7.5f;
            _tbc.isPause = false;

            if (_main != null)
            {
                _main.OnShot();
            }
            
            _ball = null;
            _tbc = null;

            // SetLink kills the delay if the launcher is destroyed, so no ball spawns after that.
            DOVirtual.DelayedCall(shotInterval, () =>
            {
                ShotReady();
            }).SetLink(gameObject);
        }
    }
}
