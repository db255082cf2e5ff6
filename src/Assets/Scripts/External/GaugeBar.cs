/*
 * Resizes a mask RectTransform along one axis in proportion to a value clamped to the range from
 * _minRange to _maxRange. Start takes the mask's current size on the chosen axis as the full
 * length, resets the value to the minimum and applies it. The number setter, and SetRange when
 * asked, apply the value again. Fan mode records a length of 360 but never changes the mask's
 * size.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ALDAREX
{
/// <summary>
/// ゲージクラス.
/// </summary>
public class GaugeBar : MonoBehaviour
{
    /// <summary>ゲージの向き</summary>
    public enum GaugeDirection
    {
        Vertical,
        Horizontal,
        Fan,
    }

    /// <summary>ゲージの増減方向</summary>
    [SerializeField]
	private GaugeDirection _direction;
    /// <summary>ゲージの最大数</summary>
	[SerializeField]
	private float _maxRange = 100;
    /// <summary>ゲージの最小数</summary>
	[SerializeField]
	private float _minRange = 0;
    /// <summary>ゲージの描画数(参照先)</summary>
    [SerializeField]
	private float _current;
    /// <summary>マスク領域</summary>
	[SerializeField]
	private RectTransform _mask;

    /// <summary>マスク領域の横幅</summary>
	private float _length;

    /// <summary>
    /// Use this for initialization, inherited from MonoBehaviour.
    /// </summary>
	private void Start()
	{
		// Any value assigned before Start is overwritten here with the minimum, so the bar starts
		// empty.
		this._current = _minRange;
        if (this._mask != null)
        {
            switch (this._direction)
            {
                case GaugeDirection.Vertical:
                    // The mask's size at Start is taken as the full-gauge length, so it must be
                    // laid out at full size beforehand.
                    this._length = this._mask.sizeDelta.y;
                    break;
                case GaugeDirection.Horizontal:
                    this._length = this._mask.sizeDelta.x;
                    break;
                case GaugeDirection.Fan:
                    // Fan uses 360 as its length, but UpdateMask leaves the size unchanged in this
                    // mode.
                    this._length = 360;
                    break;
                default:
                    break;
            }
            UpdateMask();
        }
    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
	private void Update()
	{
	}

	/// <summary>
	/// マスク画像のレイアウトを更新する
	/// </summary>
	private void UpdateMask()
	{
		// マスク更新
		if (this._current < this._minRange)
			this._current = this._minRange;
		else if (this._current > this._maxRange)
			this._current = this._maxRange;

        if (this._mask != null)
        {
            // Linear mapping of the clamped value onto the length: with min 0, max 100, length 200
            // and current 25, width is 25 * 200 / 100 = 50. min and max must differ, or the
            // division is by zero.
            var width = (this._current - this._minRange) * this._length / (this._maxRange - this._minRange);
            Vector2 size = this._mask.sizeDelta;
            switch (this._direction)
            {
                case GaugeDirection.Vertical:
                    size.y = width;
                    break;
                case GaugeDirection.Horizontal:
                    size.x = width;
                    break;
                case GaugeDirection.Fan:
                    break;
                default:
                    break;
            }
            // Only the chosen axis changes, because size was copied from the mask's current
            // sizeDelta.
            this._mask.sizeDelta = size;
        }
    }

    /// <summary>
    /// 表示数を調整する 
    /// </summary>
    public float number
    {
        get { return this._current; }
        // UpdateMask clamps the stored value, so setting 150 with max 100 reads back as 100.
        set { this._current = value; this.UpdateMask(); }
    }

    /// <summary>
    /// ゲージの範囲を変更する
    /// </summary>
    /// <param name="min"></param>
    /// <param name="max"></param>
    /// <param name="update"></param>
    public void SetRange(float min, float max, bool update = false)
    {
        this._minRange = min;
        this._maxRange = max;

        // Without update, the new range takes effect at the next number assignment, and _current
        // is not re-clamped until then.
        if (update == true)
        {
            this.UpdateMask();
        }
    }
}
}
