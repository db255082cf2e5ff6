/*
 * Reports a vertical drag distance through one callback. OnBeginDrag records the pointer's screen
 * position, and each OnDrag passes the current y minus that start y, which is positive above the
 * start. Ending the drag, leaving the object, pausing or ResetScratch clears the drag flag, so
 * later drag events are ignored until a new drag begins.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace ALDAREX
{
    /// <summary>
    /// マウスでスクラッチする
    /// </summary>
    public class PeelOffMouse : MonoBehaviour,IDragHandler,IBeginDragHandler,IEndDragHandler,IPointerExitHandler
    {
        /// <summary>
        /// ドラッグ量を通知するイベント
        /// </summary>
        private UnityEngine.Events.UnityAction<float> _event;

        /// <summary>
        /// ドラッグの開始点
        /// </summary>
        private Vector2 _dragStart = Vector2.zero;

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
        /// Only one listener is kept; a new call replaces it.
        /// </summary>
        public void SetEvent(UnityEngine.Events.UnityAction<float> ev) => _event = ev;
        public void ResetScratch() => _isBeginDrag = false;
        public void OnBeginDrag(PointerEventData eventData)
        {
            _isBeginDrag = true;
            _dragStart = eventData.position;
        }
        public void OnDrag(PointerEventData eventData)
        {
            // Distance is measured from the drag start, not the previous event: for a start at y
            // 300 and a pointer at 240 the value is -60.
            if (_isBeginDrag && !_pause && _event != null) _event(eventData.position.y - _dragStart.y);
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            _isBeginDrag = false;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            _isBeginDrag = false;
        }
        private void OnTriggerEnter2D(Collider2D collision)
        {
        }
        private void OnTriggerStay2D(Collider2D collision)
        {
        }
        private void OnTriggerExit2D(Collider2D collision)
        {
        }
    }
}
