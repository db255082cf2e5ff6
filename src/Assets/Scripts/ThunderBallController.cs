/*
 * Moves one sprite ball down the screen each frame at a set speed, adds a drift vector, and can
 * sway it sideways on a sine curve. In shot mode Start grows the ball into view, and only after
 * that grow tween finishes can a click cut it. In the other mode the ball appears at full size and
 * Update fades its material out. A trigger contact either destroys the ball or reverses one drift
 * component. A successful click runs Kill and reports the hit to the ThunderBallMain found in the
 * scene. Start reads the mode only once, so SetMode must be called before Start runs to change the
 * opening scale.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

namespace ALDAREX
{
	/// <summary>
	/// 雷球の動かし方を決めるコンポーネント.
	/// </summary>
	public class ThunderBallController : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// 動作タイプ.
		/// </summary>
		public enum DirectionType
		{
			/// <summary>
			/// 直進.
			/// </summary>
			Straight = 0,
			/// <summary>
			/// カーブ.
			/// </summary>
			Curve,
			/// <summary>
			/// ウェーブ.
			/// </summary>
			Wave
		}

		/// <summary>
		/// Sideways swing distance from the start x in Curve mode; Update multiplies the sine by
		/// this, so 2 moves the ball up to 2 units either side.
		/// </summary>
		[SerializeField]
		private float _amp = 2f;	//	カーブモードの横移動量（定数）

		/// <summary>
		/// Angular rate of the Curve sway in radians per second of elapsed time; with 2, one full
		/// swing takes about 3.14 seconds.
		/// </summary>
		[SerializeField]
		private float _freq = 2f;	//	カーブモードの横移動の周期（倍率）

		/// <summary>
		/// 動作タイプ.
		/// </summary>
		[SerializeField]
		private DirectionType _dirType = DirectionType.Straight;

		[SerializeField]
		private float _startScale = 0.1f;   //  スケールアニメの開始スケール値

		[SerializeField]
		private float _endScale = 1f;   //  スケールアニメの終了スケール値

		/// <summary>
		/// Length of the grow-in tween in Start; the ball already moves during it, but clicks are
		/// refused until it completes.
		/// </summary>
		[SerializeField]
		private float _startDelay = 0.5f;   //  開始後移動開始までの時間

		/// <summary>
		/// 移動量
		/// </summary>
		private Vector3 _moveOffset = Vector3.zero;

		/// <summary>
		/// 初期の座標位置
		/// </summary>
		private Vector3 _defaultPosition = Vector3.zero;

		/// <summary>
		/// 速度.
		/// </summary>
		[SerializeField]
		private float _speed = 1f;

		/// <summary>
		/// 画面を生成モードで生成されたかどうか.
		/// </summary>
		private bool _shotMode = true;

		/// <summary>
		/// ポーズフラグ.
		/// </summary>
		[SerializeField]
		private bool _pause = false;

		/// <summary>
		/// 削除開始フラグ.
		/// </summary>
		private bool _removeReady = false;

		/// <summary>
		/// 経過時間.
		/// </summary>
		private float _durationTime = 0f;

		/// <summary>
		/// アクション可能フラグ.
		/// </summary>
		private bool _actionReady = false;

		/// <summary>
		/// ポーズ状態プロパティ.
		/// </summary>
		public bool isPause
		{
			// Setting this true freezes movement in Update and blocks clicks; Kill sets it so a
			// cut ball stops where it was hit.
			get { return _pause; }
			set { _pause = value; }
		}

		/// <summary>
		/// アクション状態プロパティ.
		/// </summary>
		public bool isActionReady
		{
			// Becomes true only when the shot-mode grow tween completes, so a ball that is not in
			// shot mode never accepts clicks.
			get { return _actionReady; }
			private set { _actionReady = value; }
		}

		/// <summary>
		/// 移動ベクトルプロパティ.
		/// </summary>
		public Vector2	direction
        {
            // The 2D value is widened to a Vector3 with z 0 and replaces the whole drift vector,
            // the same as MoveOffset.
            set { _moveOffset = value; }
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		private void Awake()
		{
		}

		/// <summary>
		/// 開始処理.
		/// </summary>
		private void Start()
		{
			//	初期化
			_defaultPosition = transform.localPosition;
			// Elapsed time restarts here so the Curve sine starts at zero and the ball begins
			// exactly at its spawn x.
			_durationTime = 0f;

            //  生成モードだったら
            if (_shotMode)
            {
                //  開始スケールにセット
                transform.localScale = Vector3.one * _startScale;

                //  スケールアニメ
                transform.DOScale(_endScale, _startDelay)
                    .SetEase(Ease.OutSine)
                    .OnComplete(() =>
                    {
                        isActionReady = true;
                    });
            }
            else
            {
                //  ノーマルスケール
                transform.localScale = Vector3.one;

                //  AnimationComponentは無効化
                var _anime = GetComponent<Animator>();
                if (_anime != null)
                {
                    _anime.enabled = false;
                }
            }
        }

        /// <summary>
        /// フレーム更新処理.
        /// </summary>
        private void Update()
		{
			// While paused, elapsed time does not advance either, so the Curve phase resumes where
			// it stopped.
			if (_pause == true)
				return;

			_durationTime += Time.deltaTime;

			float moveOffsetY = Time.deltaTime * _speed;
			// Drift is scaled by frame time, so _moveOffset is in units per second, and the fall
			// speed is subtracted from y separately; a drift of (1, 0) with speed 1 moves
			// down-right at 1 unit per second on each axis.
			Vector3 pos = transform.localPosition + _moveOffset * Time.deltaTime;
			pos.y -= moveOffsetY;

			//	タイプ別に移動量を確定させる
			if (_shotMode && _dirType == DirectionType.Curve) 
			{
				// In Curve shot mode x is recomputed from the start x rather than accumulated, so
				// the horizontal drift has no effect; with amp 2 and freq 2 at 0.785 s, sin(1.57)
				// is 1 and x is start plus 2.
				pos.x = _defaultPosition.x + Mathf.Sin(_durationTime * _freq) * _amp;
			}
			transform.localPosition = pos;

			//	非ショットモードだったら
			if (!_shotMode && _removeReady)
            {
				MeshRenderer _renderer = GetComponent<MeshRenderer>();
				// The flag is cleared only when a MeshRenderer exists, so the fade starts once;
				// without one the check repeats every frame and does nothing.
				if(_renderer != null)
                {
					// Reading material gives this renderer its own material instance, so the
					// one-second fade to transparent changes only this ball.
					_renderer.material.DOColor(Color.clear, 1f);

					_removeReady = false;
				}
            }
		}

		/// <summary>
		/// トリガー進入処理.
		/// </summary>
		private void OnTriggerEnter2D(Collider2D collision)
		{
			// Wallと接触したら消滅
			if (collision.tag == "Wall")
			{
				// Destroy takes effect at the end of the frame, so the collider is turned off
				// first to stop further trigger contacts in between.
				GetComponent<Collider2D>().enabled = false;
				Destroy(this.gameObject);
				return;
			}

			//	方向転換壁と当たったら
            if (collision.tag == "Direction")
            {
				// The wall side comes from the other object's name. Each branch reverses a
				// component only while the ball moves the matching way, so a second touch cannot
				// flip it back, and the returns allow at most one flip per contact.
				string _wallName = collision.name;

				if (_wallName.Contains("Left") && _moveOffset.x > 0)
				{
					_moveOffset.x = -_moveOffset.x;
					return;
				}

				if (_wallName.Contains("Right") && _moveOffset.x < 0)
				{
					_moveOffset.x = -_moveOffset.x;
					return;
				}

				if (_wallName.Contains("Up") && _moveOffset.y < 0)
				{
					_moveOffset.y = -_moveOffset.y;
					return;
				}

				if (_wallName.Contains("Down") && _moveOffset.y > 0)
				{
					_moveOffset.y = -_moveOffset.y;
				}
			}
		}

		/// <summary>
		/// ショット状態にセットする.
		/// ショット状態にしない場合はDefaultレイヤーに引っ越しして消失を開始する.
		/// </summary>
		/// <param name="shot">ショット状態フラグ.</param>
		public void SetMode(bool shot)
        {
			_shotMode = shot;

            if (!_shotMode)
            {
				//	Defaultレイヤーに引っ越し
				gameObject.layer = 0;

				//	消失開始状態にするよ
				_removeReady = true;
            }
        }

		/// <summary>
		/// 移動ベクトルをセットする.
		/// </summary>
		public void MoveOffset(Vector3 v)
        {
			_moveOffset = v;
        }

		/// <summary>
		/// ショット時のパラメータをセットする.
		/// </summary>
		public void ShotParams(int style, float speed, float amp, float freq)
        {
			// A negative style leaves all four settings unchanged, so speed, amp and freq are only
			// applied together with a style.
			if(style >= 0)
            {
				_dirType = (DirectionType)style;
				_speed = speed;
				_amp = amp;
				_freq = freq;
			}
        }

		/// <summary>
		/// クリックで切られる処理(雷球ゲームのみ).
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			// The controller is looked up on every click; with none in the scene, before the
			// grow-in ends, or while paused, the click is ignored.
			var main = FindObjectOfType<ThunderBallMain>();
			if (main == null || !isActionReady || isPause)
				return;
			// Kill pauses the ball first, so a second click during its fade-out fails the isPause
			// check.
			Kill();
			main.OnAttack();
		}

		/// <summary>
		/// 当たった時の処理.
		/// </summary>
		public void Kill()
        {
			//	切られたら当たり判定をなくす.
			GetComponent<Collider2D>().enabled = false;
			isPause = true;

			var _renderer = GetComponent<SpriteRenderer>();

			//	大きくしながら同時に消す.
			Sequence seq = DOTween.Sequence();
			// The scale-up to 2 and the fade to zero alpha run side by side for one second, and
			// the object is destroyed only after both finish.
			seq.Append(transform.DOScale(2f, 1f));
			seq.Join(_renderer.DOColor(new Color(1f, 1f, 1f, 0f), 1.0f));
			seq.OnComplete(() =>
			{
				Destroy(gameObject);
			});
			seq.Play();
		}
	}
}
