/*
 * Turns pointer callbacks into the handlers set by the setter methods, each wrapped so it receives
 * the id given with it. Passing null clears one handler, and DisableEvents clears them all. While
 * isLock is set, no handler runs and the click countdown pauses. A plain click and a timed click
 * exclude each other, since each setter clears the other. The timed one fires once: false on a
 * click, or true from Update when its time runs out. Drags report offsets from the drag start, and
 * a distance handler reports each step of at least _distance along x.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ALDAREX
{
    /// <summary>
    /// ポインタ入力(クリック・上下・進入・ドラッグ)を番号付きのイベントとして通知する
    /// </summary>
    public class ButtonEvent : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>ドラッグ量を監視する方向</summary>
        public enum DragDirection
        {
            /// <summary>
            /// This is the only value, and OnDrag measures along x.
            /// </summary>
            LeftRight,
        }

        /// <summary>イベント番号</summary>
        [SerializeField, Tooltip("イベント番号")]
        private int _eventId;

        /// <summary>クリック時のイベント</summary>
        private UnityAction _click;

        /// <summary>待ち時間付きクリックのイベント(true:時間切れ)</summary>
        private UnityAction<bool> _clickWithTimer;

        /// <summary>待ち時間の残り(0未満は時間切れなし)</summary>
        private float _timer = -1f;

        /// <summary>押した時・離した時・進入時のイベント</summary>
        private UnityAction _down;
        private UnityAction _up;
        private UnityAction _enter;

        /// <summary>ドラッグ開始・ドラッグ中・ドラッグ終了・ドラッグ量のイベント</summary>
        private UnityAction<Vector2> _dragBegin;
        private UnityAction<Vector2> _drag;
        private UnityAction<Vector2> _dragEnd;
        private UnityAction<Vector2> _dragDistance;

        /// <summary>ドラッグ量の判定距離</summary>
        private float _distance;

        /// <summary>ドラッグの開始点</summary>
        private Vector2 _dragStart = Vector2.zero;

        /// <summary>ドラッグ量を測る基準点</summary>
        private Vector2 _distanceStart = Vector2.zero;

        /// <summary>イベント番号</summary>
        public int eventId => _eventId;

        /// <summary>ロック中は何も通知しない</summary>
        public bool isLock { get; set; }

        /// <summary>クリックを受け付ける(evがnullなら受け付けない)</summary>
        public void ClickEvent(int id, UnityAction<int> ev = null)
        {
            // The id is captured in the closure, so each callback gets the id given here; every
            // setter below wraps its handler the same way.
            _click = ev == null ? (UnityAction)null : () => ev(id);
            _clickWithTimer = null;
        }

        /// <summary>クリックをtime秒まで受け付ける(time未満でクリックなしなら時間切れで通知、0未満はクリックを待つ)</summary>
        public void ClickWithTimer(int id, float time, UnityAction<int, bool> ev, UnityAction ev2 = null)
        {
            // A negative time means the wait ends only on a click.
            _clickWithTimer = ev == null ? (UnityAction<bool>)null : b => ev(id, b);
            _timer = time;
            _click = null;
        }

        public void DragBeginEvent(int id, UnityAction<int, Vector2> ev) => _dragBegin = ev == null ? (UnityAction<Vector2>)null : p => ev(id, p);
        public void DragEndEvent(int id, UnityAction<int, Vector2> ev) => _dragEnd = ev == null ? (UnityAction<Vector2>)null : p => ev(id, p);
        public void DragEvent(int id, UnityAction<int, Vector2> ev) => _drag = ev == null ? (UnityAction<Vector2>)null : p => ev(id, p);

        /// <summary>指定方向にdistanceだけ動くたびに、その移動量を通知する</summary>
        public void DragDistanceEvent(int id, DragDirection dir, float distance, UnityAction<int, Vector2> ev)
        {
            _dragDistance = ev == null ? (UnityAction<Vector2>)null : p => ev(id, p);
            _distance = distance;
        }

        public void UpDownEvent(int id, UnityAction<int> down, UnityAction<int> up)
        {
            _down = down == null ? (UnityAction)null : () => down(id);
            _up = up == null ? (UnityAction)null : () => up(id);
        }

        public void EnterEvent(int id, UnityAction<int> ev) => _enter = ev == null ? (UnityAction)null : () => ev(id);

        /// <summary>全てのイベントを解除する</summary>
        public void DisableEvents()
        {
            // Only the handlers are cleared; _distance and the drag start points keep their
            // values.
            _click = _down = _up = _enter = null;
            _clickWithTimer = null;
            _dragBegin = _drag = _dragEnd = _dragDistance = null;
        }

        private void Update()
        {
            // A lock or a negative time stops the countdown, which resumes with the time left once
            // unlocked. With time 2, the call with true comes in the first frame that takes the
            // elapsed total past 2 seconds.
            if (isLock || _clickWithTimer == null || _timer < 0f) return;
            _timer -= Time.deltaTime;
            if (_timer < 0f) FireClickWithTimer(true);
        }

        /// <summary>待ち時間付きクリックを1度だけ通知する</summary>
        private void FireClickWithTimer(bool timeUp)
        {
            // The handler is cleared before it runs, so it fires once and may re-arm with
            // ClickWithTimer without that being undone.
            var ev = _clickWithTimer;
            _clickWithTimer = null;
            ev(timeUp);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isLock) return;
            if (_clickWithTimer != null) FireClickWithTimer(false);
            else _click?.Invoke();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!isLock) _down?.Invoke();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!isLock) _up?.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isLock) _enter?.Invoke();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The start points are recorded even while locked, so a drag begun during a lock
            // measures from its real start once unlocked.
            _dragStart = _distanceStart = eventData.position;
            if (!isLock) _dragBegin?.Invoke(eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (isLock) return;
            // The offset is measured from the drag start, not from the previous event.
            _drag?.Invoke(eventData.position - _dragStart);
            var move = eventData.position - _distanceStart;
            // With distance 100 and a start at x 0, reaching x 130 reports that move and shifts
            // the base to 130, so the next report needs x 230 or 30. A distance of 0 fires on
            // every drag event.
            if (_dragDistance != null && Mathf.Abs(move.x) >= _distance)
            {
                _distanceStart = eventData.position;
                _dragDistance(move);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!isLock) _dragEnd?.Invoke(eventData.position);
        }
    }
}
