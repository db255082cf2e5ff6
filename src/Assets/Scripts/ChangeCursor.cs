/*
 * Shows _cursor at _hotSpot while the pointer is over this object. _isOver lets a change to enable
 * during hover swap at once, to the texture or back to the default. Leaving always restores the
 * default cursor, even when changing is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ALDAREX
{
    /// <summary>ポインタが乗っている間カーソルを変えるクラス</summary>
    public class ChangeCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>カーソル画像</summary>
        [SerializeField, Tooltip("カーソル画像")]
        private Texture2D _cursor;

        /// <summary>カーソルの基準位置</summary>
        [SerializeField, Tooltip("カーソルの基準位置")]
        private Vector2 _hotSpot = Vector2.zero;

        /// <summary>カーソル変更が有効か</summary>
        [SerializeField, Tooltip("カーソル変更が有効か")]
        private bool _enable = true;

        /// <summary>ポインタが乗っているか</summary>
        private bool _isOver;

        /// <summary>カーソル変更の有効状態</summary>
        public bool enable
        {
            get => _enable;
            set
            {
                _enable = value;
                if (_isOver) Cursor.SetCursor(_enable ? _cursor : null, _hotSpot, CursorMode.Auto);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isOver = true;
            if (_enable) Cursor.SetCursor(_cursor, _hotSpot, CursorMode.Auto);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isOver = false;
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
