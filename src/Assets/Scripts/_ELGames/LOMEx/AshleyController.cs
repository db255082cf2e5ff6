/*
 * Drives a sprite character through a small state machine in which SetState picks a mode and
 * primes it, and Update runs that mode's per-frame routine only while isPause is false. isPause
 * starts true, and only its setter changes it. Shot mode keeps moving the object to one of five x
 * slots at y 3 and spawning a projectile, set up with the values stored by ShotParam. MoveRandom
 * chains cubic Bezier segments inside ±_moveArea, and OnAttack replaces the current segment with
 * one aimed toward a sender. Trigger contacts either fire the UnityEvent ("Shot") or rewrite the
 * straight-line velocity used by the horizontal and vertical modes ("Direction").
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using DG;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Plugins;
using Spine;
using System.Linq;
using UnityEngine.Events;

namespace ALDAREX
{
	public class AshleyController : MonoBehaviour
	{
		[SerializeField]
		private List<Sprite> _sprites = new List<Sprite>();

        [SerializeField]
        private List<string> _animeNames = new List<string>();
        [SerializeField]
        private float _shotDelay = 1.5f;
		[SerializeField, Tooltip("移動範囲±")]
		private Vector2 _moveArea = Vector2.one;
        [SerializeField]
        private float _maxControlDistance = 1.0f;
        [SerializeField]
        private GameObject _shotPrefab;
		[SerializeField, Tooltip("吹き出し:笑い/怒り")]
		private GameObject[] _balloons = new GameObject[2];
        [SerializeField]
        private UnityEvent _events = new UnityEvent();

        private SpriteRenderer _render;
        private Animator _anim;

        private bool _isPause = true;
        private float _delayWait;
        private AshleyState _state;
        private Vector3 _moveSpeed = Vector3.zero;
        /// <summary>
        /// The four control points P0..P3 of the current Bezier segment; _moveRate below is its
        /// curve parameter t, which UpdateMoveRand keeps below 1 before sampling.
        /// </summary>
        private Vector3[] _movePositions = new Vector3[4];
        private float _moveRate;
        /// <summary>
        /// _randScale is how much t advances per second, so 0.5 crosses one segment in 2 seconds;
        /// _changeSpeedReady means _randScaleDelay should replace it at the next segment boundary.
        /// </summary>
        private float _randScale = 1.0f;
        private bool _changeSpeedReady = false;
		private float _randScaleDelay = 1.0f;

        private int _shotStyle = -1;
        private float _shotSpeed = 1.0f;

		[SerializeField]
		private int _spriteIndex;

        public enum AshleyState
        {
            Stop = 0,
            Shot,
            MoveHorizontal,
            MoveVirtical,
            MoveRandom,
            Win,
            Lose,
        }

        void Awake()
        {
            _render = GetComponent<SpriteRenderer>();
            _anim = GetComponent<Animator>();
        }


        void Start()
        {
            SetSprite(_spriteIndex);
        }


		void Update()
		{
			if (!_isPause)
			{
				UpdateAshley();
			}
		}


        /// <summary>
        /// An index at or past the end of _animeNames, or one whose name is empty, leaves both the
        /// animation and _spriteIndex unchanged.
        /// </summary>
        private void SetSprite(int index)
        {
            if (_anim != null)
            {
                if (_animeNames.Any() && index < _animeNames.Count && !string.IsNullOrEmpty(_animeNames[index]))
                {
                    _spriteIndex = index;
                    _anim.Play(_animeNames[index]);
                }
            }
        }


        public bool isPause
        {
            set
            {
                _isPause = value;
            }
            get
            {
                return _isPause;
            }
        }

        public void SetState(AshleyState s)
        {
            _state = s;
            // Zeroing the wait makes Shot mode fire on its first unpaused frame instead of after a
            // full _shotDelay.
            _delayWait = 0.0f;

            switch (s)
            {
                case AshleyState.Stop:
                    SetSprite(0);
                    break;
                case AshleyState.Shot:
                    break;
                case AshleyState.MoveHorizontal:
                    // Random.Range on ints excludes the upper bound, so this yields 0 or 1 and
                    // picks left or right at speed 2 with equal odds.
                    SetSpeed(UnityEngine.Random.Range(0, 2) == 0 ? -2.0f : 2.0f, 0.0f);
                    break;
                case AshleyState.MoveVirtical:
                    break;
                case AshleyState.MoveRandom:
					InitPositions(start: true);
                    break;
                case AshleyState.Win:
                    SetSprite(2);
                    break;
                case AshleyState.Lose:
                    SetSprite(3);
                    break;
            }
        }

        public void SetSpeed(float x, float y)
        {
            _moveSpeed = new Vector3(x, y, 0.0f);
        }

        /// <summary>
        /// Applies at once, clamped so negative input becomes 0 and freezes the curve, and cancels
        /// any scale still waiting in _randScaleDelay.
        /// </summary>
        public void SetRandScale(float scale)
        {
            if (scale < 0.0f)
            {
                scale = 0.0f;
            }
            _randScale = scale;
            _changeSpeedReady = false;
        }
		/// <summary>
		/// Unlike SetRandScale, this value is applied inside UpdateMoveRand only when a segment
		/// ends, so the current curve keeps its speed.
		/// </summary>
		public void SetRandScaleDelay(float scale)
		{
            if (scale < 0.0f)
            {
                scale = 0.0f;
            }
            _randScaleDelay = scale;
            _changeSpeedReady = true;
        }

		private void UpdateAshley()
		{
			switch (_state)
			{
				case AshleyState.Stop:
					break;
				case AshleyState.Shot:
					UpdateShot();
					break;
				case AshleyState.MoveHorizontal:
				case AshleyState.MoveVirtical:
					UpdateMove();
					break;
				case AshleyState.MoveRandom:
					UpdateMoveRand();
					break;
			}
		}


        private void UpdateShot()
        {
            _delayWait -= Time.deltaTime;
            if (_delayWait <= 0.0f)
            {
                Shot();
                _delayWait = _shotDelay;
            }
        }

        private void UpdateMove()
        {
            Vector3 pos = transform.position;
            pos += Time.deltaTime * _moveSpeed;
            transform.position = pos;
        }

        private void UpdateMoveRand()
        {
            // Overshoot carries into the next segment: at t 0.9 with a frame adding 0.3, t becomes
            // 1.2, InitPositions subtracts 1 and the new curve starts at 0.2. The loop handles
            // several segments in one frame, and SetRandScale clears the ready flag so the delayed
            // scale is applied once.
            _moveRate += Time.deltaTime * _randScale;
            while (_moveRate >= 1.0f)
            {
                if (_changeSpeedReady)
                {
                    SetRandScale(_randScaleDelay);
                }
				InitPositions(start: false);
            }
            // ベジェ曲線
            transform.position = GetBezierPoint(_movePositions[0], _movePositions[1], _movePositions[2], _movePositions[3], _moveRate);
        }

		/// <summary>
		/// A style below 0, as in the default of -1, leaves spawned projectiles unconfigured by
		/// Shot.
		/// </summary>
		public void ShotParam(int style, float speed, float minAmp, float maxAmp, float minFreq, float maxFreq)
        {
			(_shotStyle, _shotSpeed, _shotAmpMin, _shotAmpMax, _shotFreqMin, _shotFreqMax) = (style, speed, minAmp, maxAmp, minFreq, maxFreq);
        }

		private float _shotAmpMin;
		private float _shotAmpMax;
		private float _shotFreqMin;
		private float _shotFreqMax;
        void Shot()
        {
            // rnd 0..4 maps to x -2..2 at y 3, set as the local position here and reused as the
            // projectile's world position.
            int rnd = UnityEngine.Random.Range(0, 5);
            Vector3 position = new Vector3(rnd - 2, 3, 0);
            this.transform.localPosition = position;

            SetSprite(1);

            var obj = Instantiate(_shotPrefab);
            obj.transform.position = position;

            if (_shotStyle >= 0)
            {
                var ball = obj.GetComponent<ThunderBallController>();
                if (ball != null)
                {
                    // Sign applied to the amplitude: slot 0 is always positive, slot 4 always
                    // negative, and slots 1..3 are positive or negative with equal odds.
                    float dir = 1.0f;
                    if (rnd == 4)
                    {
                        dir = -1.0f;
                    }
                    else if (rnd > 0 && UnityEngine.Random.Range(0, 2) != 0)
                    {
                        dir = -1.0f;
                    }
                    float amp = UnityEngine.Random.Range(_shotAmpMin, _shotAmpMax);
                    float freq = UnityEngine.Random.Range(_shotFreqMin, _shotFreqMax);
                    ball.ShotParams(_shotStyle, _shotSpeed, amp * dir, freq);
                }
            }
        }

        void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.tag == "Shot")
            {
                var sc = collision.gameObject.GetComponent<ThunderBallController>();
                if (sc != null)
                {
                    sc.Kill();
                }
                // The projectile is removed on any hit, but the reaction sprite and the event only
                // fire while the result is not yet decided.
                if(_state != AshleyState.Win && _state != AshleyState.Lose)
                {
                    SetSprite(4);
                    _events.Invoke();
                }
            }
            else if(collision.tag == "Direction")
            {
				// The collider's name selects the change, tested in this order so the first
				// keyword found wins; "LeftUp" only sets x. Horz, Vart and Reverse flip a
				// component to magnitude 2, and a zero component becomes -2. Random keeps
				// magnitude 2 on a random heading.
				var name = collision.name;
				float speed = 2.0f;
				if(name.Contains("Left"))
				{
					_moveSpeed.x = -speed;
				}
				else if(name.Contains("Right"))
				{
					_moveSpeed.x = speed;
				}
				else if(name.Contains("Up"))
				{
					_moveSpeed.y = speed;
				}
				else if(name.Contains("Down"))
				{
					_moveSpeed.y = -speed;
				}
				else if(name.Contains("Horz"))
				{
					_moveSpeed.x = speed * (_moveSpeed.x < 0 ? 1 : -1);
				}
				else if(name.Contains("Vart"))
				{
					_moveSpeed.y = speed * (_moveSpeed.y < 0 ? 1 : -1);
				}
				else if(name.Contains("Reverse"))
				{
					_moveSpeed.x = speed * (_moveSpeed.x < 0 ? 1 : -1);
					_moveSpeed.y = speed * (_moveSpeed.y < 0 ? 1 : -1);
				}
				else if(name.Contains("Random"))
				{
					float a = UnityEngine.Random.Range(0, Mathf.PI * 2.0f);
					_moveSpeed.x = speed * Mathf.Cos(a);
					_moveSpeed.y = speed * Mathf.Sin(a);
				}
			}
		}

		/// <summary>
		/// With start true, builds a fresh segment from the current position to a random point in
		/// the area. With start false, the new P0 is the old P3 and the new P1 mirrors the old P2
		/// through it, so the tangent matches across the join; an old P2 of (1,0) and a P0 of (2,0)
		/// give a P1 of (3,0).
		/// </summary>
		private void InitPositions(bool start)
		{
			//p0
			{
				var pos = new Vector3(
					x: UnityEngine.Random.Range(-_moveArea.x, _moveArea.x),
					y: UnityEngine.Random.Range(-_moveArea.y, _moveArea.y),
					z: 0.0f
				);
				if (start)
				{
					_movePositions[0] = this.transform.position;
					_movePositions[3] = pos;
				}
				else
				{
					_movePositions[0] = _movePositions[3];
					// p0を挟んでp2の反対側
					_movePositions[1] = _movePositions[0] + (_movePositions[0] - _movePositions[2]);
					_movePositions[3] = pos;
				}
			}
			//p2
			{
				// Rotating Vector3.up about z places P2 at a random point on a circle of radius
				// _maxControlDistance around P3.
				_movePositions[2] = _movePositions[3] + Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 360.0f)) * Vector3.up * _maxControlDistance;
			}
			//p1
			if (start)
			{
				_movePositions[1] = _movePositions[0] + Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 360.0f)) * Vector3.up * _maxControlDistance;
			}
			if (start)
			{
				_moveRate = 0.0f;
			}
			else
			{
				// オーバーした分
				_moveRate--;
			}
		}

		// ベジェ曲線
		private Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // At t 0 this returns p0 and at t 1 it returns p3, so segments join where P3 becomes
            // the next P0.
            float s = 1.0f - t;
            // B(t) = (1-t)^3 P0 + 3(1-t)^2 t P1 + 3(1-t)t^2 P2 + t^3 P3   (0<=t<=1)
            return s * s * s * p0 + 3 * s * s * t * p1 + 3 * s * t * t * p2 + t * t * t * p3;
        }

		/// <summary>
		/// Only num 10 acts. The new segment runs from here to the midpoint toward the sender,
		/// clamped into the area: self (0,0), sender (4,2) and area (1,1) give (2,1), clamped to
		/// (1,1). P1 leans within ±30 degrees of that direction. _state is left unchanged, so only
		/// MoveRandom follows the curve.
		/// </summary>
		public void OnAttack(int num, GameObject sender)
		{
			// 攻撃
			if(num == 10)
			{
				_movePositions[0] = this.transform.position;
				var pos = (sender.transform.position + this.transform.position) / 2.0f;
				if(pos.x < -_moveArea.x)
				{
					pos.x = -_moveArea.x;
				}
				else if(pos.x > _moveArea.x)
				{
					pos.x = _moveArea.x;
				}
				if(pos.y < -_moveArea.y)
				{
					pos.y = -_moveArea.y;
				}
				else if(pos.y > _moveArea.y)
				{
					pos.y = _moveArea.y;
				}
				_movePositions[3] = new Vector3(pos.x, pos.y, 0.0f);
				_movePositions[1] = _movePositions[0] + Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(-30.0f, 30.0f)) * (_movePositions[3] - _movePositions[0]).normalized * _maxControlDistance;
				_movePositions[2] = _movePositions[3] + Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(0.0f, 360.0f)) * Vector3.up * _maxControlDistance;
				_moveRate = 0.0f;

				_events.Invoke();
			}
		}
	}
}
