/*
 * Measures how hard the pointer scrubs. OnDrag adds the distance moved since the last pointer
 * position into _move, and each Update hands that sum to _power and restarts it. Ending the drag,
 * leaving the object, ResetScratch or setting isPause stops the counting until a new drag begins.
 * A drag begun while paused counts nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ALDAREX
{
    /// <summary>
    /// マウスでスクラッチする
    /// </summary>
    public class ScratchMouse : MonoBehaviour,IDragHandler,IBeginDragHandler,IEndDragHandler,IPointerExitHandler
    {
        /// <summary>
        /// 表示部分
        /// </summary>
        [SerializeField, Tooltip("表示部分")]
        private GameObject _view;

        /// <summary>
        /// 前回のポインタ位置
        /// </summary>
        private Vector2 _lastPosition = Vector2.zero;

        /// <summary>
        /// このフレームでこすった量
        /// </summary>
        private float _move;

        /// <summary>
        /// 前のフレームでこすった量
        /// </summary>
        private float _power;

        /// <summary>
        /// ドラッグ中かどうか
        /// </summary>
        private bool _isBeginDrag = false;

        /// <summary>
        /// 一時停止中かどうか
        /// </summary>
        private bool _pause;

        /// <summary>
        /// 一時停止の設定(設定時はドラッグ状態を解除する)
        /// </summary>
        public bool isPause { get => _pause; set { _pause = value; _isBeginDrag = false; } }

        /// <summary>
        /// 表示部分の表示・非表示
        /// </summary>
        public bool show { get => _view != null && _view.activeSelf; set { if (_view != null) _view.SetActive(value); } }

        /// <summary>
        /// こする強さ(前のフレームでドラッグした距離、ドラッグ中でなければ0)
        /// </summary>
        public float power => _pause ? 0f : _power;

        public void ResetScratch() { _isBeginDrag = false; _move = 0f; _power = 0f; }
        private void Update()
        {
            // Moves of 3 and 4 pixels between two updates give a power of 7 until the next update.
            _power = _isBeginDrag ? _move : 0f;
            _move = 0f;
        }
        public void OnBeginDrag(PointerEventData eventData)
        {
            _isBeginDrag = !_pause;
            _lastPosition = eventData.position;
        }
        public void OnDrag(PointerEventData eventData)
        {
            if (_isBeginDrag) _move += (eventData.position - _lastPosition).magnitude;
            // The position is tracked even when not counting, so the next counted move starts from
            // the true pointer place.
            _lastPosition = eventData.position;
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            _isBeginDrag = false;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            _isBeginDrag = false;
        }
    }
}
