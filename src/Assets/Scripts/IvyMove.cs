/*
 * Lets the player drag an ivy tip with the pointer and then either latch it onto a collider in
 * `_targetMask` or let it ease back to where it started. The pointer and drag handlers move this
 * object and switch `_mode` among Drag, Trace and Rewind. `Update` then either follows the latched
 * transform (Trace) or eases home (Rewind), and both paths call `UpdateIvy` to re-aim the
 * stretched sprite from `_parentIvy` toward this tip. While locked or latched, every input handler
 * returns at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ALDAREX
{
    /// <summary>ツタクラス</summary>
    public class IvyMove : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>ツタの状態</summary>
        public enum IvyMode
        {
            /// <summary>
            /// Default value of `_mode`; `_mode` is private and nothing in this class sets Stop
            /// again, and `Update` does nothing in this mode.
            /// </summary>
            Stop,
            Drag,
            /// <summary>
            /// Set when a drag ends with no hit; the handlers do not block this mode, so the ivy
            /// can be dragged again while it is still easing home.
            /// </summary>
            Rewind,
            /// <summary>
            /// Latched to `_traceTransform`; nothing in this class sets `_mode` away from Trace, so
            /// the ivy then ignores all further input.
            /// </summary>
            Trace
        }

        /// <summary>ツタのオフセット種別</summary>
        public enum IvyOffsetType
        {
            /// <summary>
            /// Offset from the target's origin to the ray hit point, so the tip stays where it
            /// struck; e.g. target at (2,0) and hit at (2.5,1) give (0.5,1).
            /// </summary>
            TouchPosition,
            /// <summary>
            /// Uses `_offset` alone, whatever the hit point; with `_offset` (0,0.5) the tip sits at
            /// target + (0,0.5).
            /// </summary>
            FixedPosition,
            /// <summary>
            /// Hit offset plus `_offset`; with the numbers above this gives (0.5,1.5).
            /// </summary>
            AddOffset
        }

        /// <summary>親Ivy</summary>
        [SerializeField] private Transform _parentIvy;

        /// <summary>子Ivy(表示用)</summary>
        [SerializeField] private Transform _spriteIvy;

        /// <summary>吸着レイヤー</summary>
        [SerializeField] private LayerMask _targetMask;

        /// <summary>オフセット種別</summary>
        [SerializeField] private IvyOffsetType _offsetType;

        /// <summary>オフセット種別が接触位置以外の時のオフセット値</summary>
        [SerializeField, Tooltip("オフセット種別が接触位置以外の時のオフセット値")]
        private Vector2 _offset = Vector2.zero;
        /// <summary>
        /// World-space offset added to the latched target's position every frame; it is built from
        /// Vector2 values, so its z is always 0.
        /// </summary>
        private Vector3 _traceOffset = Vector3.zero;

        /// <summary>ドラッグ開始サウンドID</summary>
        [SerializeField, Tooltip("ドラッグ開始サウンドID")]
        private int _startDragSoundId;

        /// <summary>ツタの状態</summary>
        private IvyMode _mode;

        /// <summary>SpriteRenderer</summary>
        private SpriteRenderer _sprite;

        /// <summary>色データ</summary>
        private Color _defaultColor;

        /// <summary>初期位置</summary>
        private Vector3 _defaultPosition;

        /// <summary>吸着対象の座標</summary>
        private Transform _traceTransform;
        /// <summary>
        /// Backing field; write it through `isLock` so the sprite colour follows the flag.
        /// </summary>
        private bool _isLock;

        /// <summary>
        /// Setting true hides the sprite by making it clear, and false restores the colour captured
        /// in `Awake`; if set before `Awake` runs, `_sprite` is null and only the flag changes.
        /// </summary>
        public bool isLock {
            get { return _isLock;}
            set
            {
                _isLock = value;
                if (_sprite != null)
                {
                    if (_isLock)
                    {
                        _sprite.color = Color.clear;
                    }
                    else
                    {
                        _sprite.color = _defaultColor;
                    }
                }
            }
        }
        /// <summary>
        /// ドラッグ開始
        /// </summary>
        /// <param name="eventData"></param>
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Enters Drag from Stop or Rewind; a sound id of 0 or less plays no sound.
            if (_mode == IvyMode.Trace || isLock)
            {
                return;
            }
            _mode = IvyMode.Drag;
            if (_startDragSoundId > 0)
            {
                ELSoundManager.GetInstance().PlaySoundEffectID(_startDragSoundId);
            }
        }

        /// <summary>
        /// ドラッグ中
        /// </summary>
        /// <param name="eventData"></param>
        public void OnDrag(PointerEventData eventData)
        {
            if (_mode == IvyMode.Trace || isLock)
            {
                return;
            }
            //タッチ位置を取得
            var tp = Camera.main.ScreenToWorldPoint(eventData.position);
            // `eventData.position` is 2D, so the world point takes its depth from the camera;
            // zeroing z keeps the tip on the 2D plane.
            tp.z = 0;
            transform.position = tp;
            //向きを計算
            var dist = tp - _parentIvy.position;
            dist.z = 0;
            var d = dist.magnitude;
            dist.Normalize();
            //向きを揃える
            _spriteIvy.rotation = Quaternion.FromToRotation(Vector3.up, dist);
            // Same aiming as `UpdateIvy`, done inline so the sprite follows the finger within this
            // event.
            _spriteIvy.localPosition = _spriteIvy.rotation * Vector3.up * (d - 6);
        }

        /// <summary>
        /// ドラッグ終了
        /// </summary>
        /// <param name="eventData"></param>
        public void OnEndDrag(PointerEventData eventData)
        {
            // The raycast below starts at the release point and goes 5 units straight down, only
            // against `_targetMask`.
            if (_mode == IvyMode.Trace || isLock)
            {
                return;
            }
            // レイキャスト処理
            var hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(eventData.position), -Vector2.up, 5, _targetMask);
            //コライダー接触あり
            if (hit.collider != null)
            {
                // A hit latches the tip: Trace blocks further input and the sprite is hidden.
                _mode = IvyMode.Trace;
                _sprite.color = Color.clear;
                _traceTransform = hit.collider.gameObject.transform;
                //オフセットの設定
                switch (_offsetType)
                {
                    case IvyOffsetType.TouchPosition:
                        _traceOffset = hit.point - (Vector2)_traceTransform.position;
                        break;
                    case IvyOffsetType.FixedPosition:
                        _traceOffset = _offset;
                        break;
                    case IvyOffsetType.AddOffset:
                        _traceOffset = hit.point - (Vector2)_traceTransform.position + _offset;
                        break;
                }

                // Called directly so the tip snaps onto the target within this call instead of on
                // the next frame.
                Update();
                // POSの場合はここでダメージ処理を挟む
                var controller = hit.collider.gameObject.GetComponent<AshleyController>();
                if (controller != null)
                {
                    // Only targets carrying this controller get `OnAttack`, with 10 and the parent
                    // ivy's object.
                    controller.OnAttack(10, _parentIvy.gameObject);
                }
            }
            //接触無し
            else
            {
                // A miss starts Rewind, so `Update` eases the tip back to `_defaultPosition`.
                _mode = IvyMode.Rewind;
            }
        }

        /// <summary>
        /// タップして離した
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (_mode == IvyMode.Trace || isLock)
            {
                return;
            }
            // Skipped in Trace, so a latched sprite stays hidden; `OnPointerDown` turns it white
            // while the pointer is held.
            _sprite.color = _defaultColor;
        }

        /// <summary>
        /// タップ開始
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (_mode == IvyMode.Trace || isLock)
            {
                return;
            }
            _sprite.color = Color.white;
        }

        //初期化
        private void Awake()
        {
            // Captured here so `isLock` and `OnPointerUp` can restore the colour later.
            _sprite = GetComponent<SpriteRenderer>();
            _defaultColor = _sprite.color;
        }

        //最初の1度だけ呼ばれる
        void Start()
        {
            // Rewind target, read in `Start` after the scene has placed the object.
            _defaultPosition = transform.position;
        }

        // 更新
        void Update()
        {
            if (isLock)
            {
                return;
            }
            // 戻るモード
            if (_mode == IvyMode.Rewind) {
                // 初期座標に向けて戻る
                var dist = transform.position - _defaultPosition;
                // Removes a deltaTime×2 share of the remaining gap each frame: at 60 fps that is
                // about 3.3% per frame, closing about 86% of the gap in one second; the tip never
                // lands exactly, and the mode stays Rewind.
                transform.position -= dist * (Time.deltaTime * 2);
                UpdateIvy();
            }
            // 吸着モード
            else if (_mode == IvyMode.Trace)
            {
                // Recomputed every frame, so the tip moves with the target.
                transform.position = _traceTransform.position + _traceOffset;
                UpdateIvy();
            }
        }

        // ツタの向き更新
        private void UpdateIvy()
        {
            //向きを計算
            var dist = transform.position - _parentIvy.position;
            dist.z = 0;
            var d = dist.magnitude;
            dist.Normalize();
            //向きを揃える
            _spriteIvy.rotation = Quaternion.FromToRotation(Vector3.up, dist);
            // The sprite is placed along the direction at distance d − 6 from the parent; e.g. a
            // tip 10 units straight above gives rotation identity and localPosition (0,4,0).
            _spriteIvy.localPosition = _spriteIvy.rotation * Vector3.up * (d - 6);
        }
    }
}
