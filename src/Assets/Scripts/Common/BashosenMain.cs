/*
 * Runs a three-stage gauge-filling minigame. While playing, each frame reads the scratch input
 * strength and turns it into a signed speed that fills or drains a 0–100 gauge, and the character
 * animation follows the gauge level. ReadyGame resets state and schedules PlayGame. Reaching 100,
 * or a call to OnTimeUp, runs EndGame, which pauses input, shows the result message and hands off
 * to CloseBook. CloseBook runs a click and book-animation sequence whose callbacks end in
 * GoNextStage, which either calls ReadyGame again for the next stage or loads the Title scene.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ALDAREX
{
	public class BashosenMain : MonoBehaviour
	{
        [SerializeField]
        SkeletonGraphic _bookAnime;

        [SerializeField]
        ButtonEvent _clickWait;

        public enum GameStateS
		{
			Unknown,
			Ready,
			Play,
			Clear,
			GameOver,
		}

		[SerializeField]
		[Tooltip("ゲームモード")]
		bool _gameMode = true;

		[SerializeField]
		[Tooltip("開始メッセージ表示待ち時間")]
		float _startDelay = 2.5f;

		[SerializeField]
		ScratchMouse _scratch;

		[SerializeField]
		GaugeBar _gauge;

		[SerializeField]
		SkeletonAnimation _anime;

        [SerializeField]
        GameObject _timeUpObject;

        [SerializeField]
		[Tooltip("勝利時にセットするフラグ名")]
		string _clearKey = "Flag1";

		[SerializeField]
		[Tooltip("ゲーム中のアニメーション")]
		List<string> _animeNames = new List<string>();

		[SerializeField]
		[Tooltip("終了アニメーションIndex番号(0/1:Win, 2:Lose)")]
		List<int> _animeClear = new List<int>();

		[SerializeField]
		[Tooltip("上下判定境界値")]
		float _upDownBorder = 26;

		[SerializeField]
		[Tooltip("最大上昇速度")]
		float _upSpeedLimit = 30;

		[SerializeField]
		[Tooltip("Ready/Win/Lose")]
		RectTransform[] _messageObjects = new RectTransform[3];

		[SerializeField]
		[Tooltip("タイマ表示用アニメーター")]
		Animator[] _timerAnimator = new Animator[3];

		[SerializeField]
		[Tooltip("タイマ速度倍率(1.0=標準速度)")]
		float _timerSpeed = 1.0f;

		[SerializeField]
		[Tooltip("BGM")]
		int _soundBGM = 101;

		[SerializeField]
		[Tooltip("0:Start/1:Clear/2:GameOver/3:WinBookClose/4:LoseBookClose")]
		int[] _soundEffects = new int[] { 10, 11, 12, 13, 15 };

		/// <summary>
		/// Each entry has the form stage:sign:slot:attachment and is parsed by ChangeOptionSlot.
		/// </summary>
		[SerializeField]
		[Tooltip("ステージ毎にON/OFFsするスロット指定")]
		List<string> _optionSlotInfo = new List<string>();

		GameStateS _gameState;
		float _delayCount;
		/// <summary>
		/// Signed fill speed. It grows by _upDelta each frame while the scratch input reaches
		/// _upDownBorder; otherwise it drops to zero and then falls by 1 per frame.
		/// </summary>
		float _power;
		/// <summary>
		/// Gauge value, kept between 0 and 100 by Update.
		/// </summary>
		float _rate;
		/// <summary>
		/// Index into _animeNames shown during play; Update moves it one step at a time toward the
		/// gauge level.
		/// </summary>
		int _level;
		/// <summary>
		/// Cooldown in seconds before _level may change again.
		/// </summary>
		float _levelDelayTime;
		/// <summary>
		/// Number of cleared stages: 0 to 2 during play, 3 after the last win.
		/// </summary>
		int _stage;

		/// <summary>
		/// While false, the first click callback in CloseBook plays the book animation instead of
		/// leaving the stage; it is set back to true once that animation starts.
		/// </summary>
		bool _backToTitle = true;
		/// <summary>
		/// Per-stage gain applied to both the speed increase and the speed cap.
		/// </summary>
		float _upDelta = 1.0f;

		void Start()
		{
			_stage = 0;
			if (_clickWait != null)
			{
				_clickWait.gameObject.SetActive(false);
			}
			HideMessages();
			ReadyGame();
		}

		void HideMessages()
		{
			foreach (var msg in _messageObjects)
			{
				if (msg != null)
				{
					msg.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Resets gauge, speed and level and pauses the scratch input, then schedules PlayGame: on
		/// stage 0 after the bouncing Ready message, on later stages after 1 second.
		/// </summary>
		void ReadyGame()
		{
			_gameState = GameStateS.Ready;

			_power = 0;
			_rate = 0;
			_level = 0;
			_delayCount = 2.0f;

			if (_scratch != null)
			{
				_scratch.isPause = true;
				_scratch.show = true;
			}

			if (_gauge != null)
			{
				_gauge.number = _rate;
			}

			// In game mode later stages fill more slowly: gain is 2.0 on stage 0, 1.5 on stage 1
			// and 1.0 afterwards. Outside game mode the previous value is kept.
			if (_gameMode)
			{
				if (_stage == 0)
				{
					_upDelta = 2.0f;
				}
				else if (_stage == 1)
				{
					_upDelta = 1.5f;
				}
				else
				{
					_upDelta = 1.0f;
				} 
			}
			ChangeAnimation(0);
			ChangeOptionSlot(_stage);

			// Timers are put in the Stop state so the clock runs only once PlayGame plays Action.
			foreach (var tmAnim in _timerAnimator)
			{
				if (tmAnim != null)
				{
					tmAnim.gameObject.SetActive(true);
					tmAnim.enabled = true;
					tmAnim.SetBool("Fire",false);
					tmAnim.Play("Stop");
				}
			}

			if (_timeUpObject != null)
			{
				_timeUpObject.SetActive(false);
			}

			if (_stage == 0)
			{
				if (_messageObjects.Length>0 && _messageObjects[0] != null)
				{
					var rt = _messageObjects[0];
					// With the defaults the message appears after 2.5 s, shrinks from scale 3 to 1
					// over 1.5 s (_delayCount - 0.5), holds 0.5 s, then play begins. The start
					// sound plays 1.25 s after the message appears.
					DOVirtual.DelayedCall(_startDelay, () =>
					{
						rt.localScale = Vector3.one * 3;
						rt.gameObject.SetActive(true);
						var sc = DOTween.Sequence();
						sc.Append(rt.DOScale(1.0f, _delayCount - 0.5f).SetEase(Ease.OutBounce));
						sc.AppendInterval(0.5f).OnComplete(() =>
						{
							rt.gameObject.SetActive(false);
							PlayGame();
						});

						DOVirtual.DelayedCall(_delayCount - 0.75f, () =>
						{
							PlaySoundEffect(0);
						});
					});
				}
				else
				{
					PlayGame();
				}
			}
			else
			{
				DOVirtual.DelayedCall(1.0f, () =>
				{
					PlayGame();
				});
			}

			PlayBGM();
		}

		void PlayGame()
		{
			_gameState = GameStateS.Play;
			if (_scratch != null)
			{
				_scratch.isPause = false;
				_scratch.ResetScratch();
			}
			foreach (var tmAnim in _timerAnimator)
			{
				if (tmAnim != null)
				{
					tmAnim.gameObject.SetActive(true);
					tmAnim.SetBool("Fire", true);
					tmAnim.Play("Action");
					tmAnim.speed = _timerSpeed;
				}
			}
		}

		/// <summary>
		/// On a win the timers freeze in place because their animators are disabled, and the stage
		/// counter advances. On a loss the timers are hidden and the time-up object is shown.
		/// </summary>
		void EndGame(bool win)
		{
			StopBGM();
			if (win)
			{
				PlaySoundEffect(1);
				foreach (var tmAnim in _timerAnimator)
				{
					if (tmAnim != null)
					{
						tmAnim.enabled = false;
					}
				}
				_stage++;
			}
			else
			{
				PlaySoundEffect(2);
				foreach (var tmAnim in _timerAnimator)
				{
					if (tmAnim != null)
					{
						tmAnim.gameObject.SetActive(false);
					}
				}
				if (_timeUpObject != null)
				{
					_timeUpObject.SetActive(true);
				}
			}
			if (_scratch != null)
			{
				_scratch.isPause = true;
				_scratch.show = false;
			}
			if (win)
			{
				// After an intermediate win (_stage 1 or 2) message index 3 is shown; after the
				// third win (_stage 3) index 1 is shown.
				int ix = _stage < 3 ? 3 : 1;
				_messageObjects[ix].gameObject.SetActive(true);
				ChangeAnimation(_animeClear[0],_animeClear[1]);
			}
			else
			{
				_messageObjects[2].gameObject.SetActive(true);
				ChangeAnimation(_animeClear[2]);
			}
			_gameState = win ? GameStateS.Clear : GameStateS.GameOver;
			CloseBook(win);
		}


		/// <summary>
		/// Called from click callbacks and from book-animation completion. Play restarts only after
		/// a win with stages left. AnimationState_Complete is detached first so the completion of
		/// Mbook_GameOk2 does not call this method again. A loss or the final win returns to Title.
		/// </summary>
		void GoNextStage()
		{
			if (_gameState == GameStateS.Clear && _stage < 3)
			{
				if (_clickWait != null)
				{
					_clickWait.gameObject.SetActive(false);
				}
				if (_bookAnime != null)
				{
					_bookAnime.AnimationState.Complete -= AnimationState_Complete;
					_bookAnime.AnimationState.SetAnimation(0, "Mbook_GameOk2", false);
				}
				HideMessages();

				ReadyGame();
			}
			else
			{
				_clickWait.ClickEvent(0);
				SceneManager.LoadScene("Title");
			}
		}

		void CloseBook(bool win)
		{
			// The clear flag is saved only once all three stages are won.
			if (win && _stage>=3)
            {
				var cm = ConfigManager.GetInstance();
				cm?.SetSaveParam(_clearKey, 1);
				cm?.Save();
			}
			if (_clickWait != null)
			{
				// After an intermediate win, the click wait starts after 0.1 s with a timer
				// argument of 2.0. After a loss or the final win, it starts after 2.0 s with -1.0.
				float cwait = win && _stage < 3 ? 0.1f : 2.0f;
				float pauseWait = win && _stage < 3 ? 2.0f : -1.0f;
				if (_bookAnime != null)
				{
					_backToTitle = false;
				}
				_clickWait.gameObject.SetActive(true);
				_clickWait.ClickEvent(0);
				DOVirtual.DelayedCall(cwait, () =>
				{
					_clickWait.ClickWithTimer(1, pauseWait, (int n, bool b) =>
					{
						// Without a book animation, the first click goes straight to GoNextStage.
						if (_backToTitle)
						{
							GoNextStage();
						}
						else
						{
							if (_bookAnime != null)
							{
								if (win)
								{
									PlaySoundEffect(3);
								}
								else
								{
									DOVirtual.DelayedCall(1.0f, () =>
									{
										PlaySoundEffect(4);
									});
								}
								_backToTitle = true;
								// An intermediate win plays Mbook_GameOk1, the final win plays
								// Mbook_GameWin, and a loss plays Mbook_GameOver.
								var ani = win && _stage < 3 ? "Mbook_GameOk1" : win ? "Mbook_GameWin" : "Mbook_GameOver";
								_bookAnime.AnimationState.SetAnimation(0, ani, false);
								_clickWait.ClickEvent(0);
								// The final win registers no extra click handler, so it moves on
								// only when the book animation completes.
								if (!win || _stage < 3)
								{
									DOVirtual.DelayedCall(4f, () =>
									{
										_clickWait.ClickEvent(1, n2 =>
										{
											GoNextStage();
										});
									});
								}
								// Completion of the book animation also calls GoNextStage, so
								// whichever comes first, the delayed click or the completion,
								// moves on.
								_bookAnime.AnimationState.Complete += AnimationState_Complete;
							}
						}
					});
				});
			}
		}

		private void AnimationState_Complete(Spine.TrackEntry trackEntry)
		{
			GoNextStage();
		}

		private void Update()
		{
			if (_gameState == GameStateS.Play)
			{
				if (_scratch != null)
				{
					if (_scratch.power >= _upDownBorder)
					{
						_power += _upDelta;
					}
					else
					{
						if (_power > 0)
						{
							_power = 0;
						}
						--_power;
					}

					// On stage 0 the cap is 30 × 2.0 = 60. The gauge then rises at most 60 × 0.5 =
					// 30 per second, so it needs about 3.3 s at full speed to fill from empty.
					if (_power > _upSpeedLimit*_upDelta)
					{
						_power = _upSpeedLimit*_upDelta;
					}

					_rate += _power * Time.deltaTime * 0.5f;
					// At the bottom the speed is cleared too, so a negative speed does not build
					// up while the gauge is empty.
					if (_rate <= 0)
					{
						_rate = 0;
						_power = 0;
					}
					else if (_rate > 100)
					{
						_rate = 100;
					}

					if (_gauge != null)
					{
						_gauge.number = _rate;
					}

					// Without game mode a full gauge does not end play; only OnTimeUp can.
					if (_gameMode && _rate >= 100)
					{
						EndGame(true);
						_levelDelayTime = 0;
					}
					else if (_levelDelayTime <= 0)
					{
						// アニメーション
						var l = Mathf.FloorToInt((_rate + 10) / 20f);
						// The target is floor((rate + 10) / 20): rate 9.9 gives 0, rate 10 gives
						// 1, and 90 or more gives 5. _level moves one step per change, with 0.2 s
						// before the next rise and 0.25 s before the next fall, so a large jump
						// plays each animation in between.
						if (l > _level)
						{
							++_level;
							ChangeAnimation(_level);
							_levelDelayTime = 0.2f;
						}
						else if (l < _level)
						{
							--_level;
							ChangeAnimation(_level);
							_levelDelayTime = 0.25f;
						}
					}
					else
					{
						// The cooldown counts down only on frames where no level check runs.
						_levelDelayTime -= Time.deltaTime;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when the index is past the end of _animeNames or names an empty entry. With
		/// num2 given, num plays once and num2 is queued to loop after it; otherwise num loops.
		/// </summary>
		void ChangeAnimation(int num, int num2=-1)
		{
			if (_anime != null && _animeNames.Count > 0)
			{
				if (num < _animeNames.Count && !string.IsNullOrEmpty(_animeNames[num]))
				{
					if (num2 < 0)
					{
						_anime.state.SetAnimation(0, _animeNames[num], true);
					}
					else
					{
						_anime.state.SetAnimation(0, _animeNames[num], false);
						_anime.state.AddAnimation(0, _animeNames[num2], true, 0.0f);
					}
				}
			}
		}

		/// <summary>
		/// For example, "1:+:slotA:attachA" shows attachA in slotA on stage 1. A second field not
		/// starting with '+' empties the slot, and the fourth field is then not read.
		/// </summary>
		void ChangeOptionSlot(int stage)
		{
			foreach (var s in _optionSlotInfo)
			{
				var spl = s.Split(':');
				if (int.Parse(spl[0]) == stage)
				{
					if (spl[1][0] == '+')
					{
						_anime.Skeleton.SetAttachment(spl[2], spl[3]);
					}
					else
					{
						_anime.Skeleton.SetAttachment(spl[2], null);
					}
				}
			}
		}

		/// <summary>
		/// Ends the current stage as a loss.
		/// </summary>
		public void OnTimeUp()
		{
			EndGame(false);
		}

		public void OnChangeSpeed(float sp)
		{
		}

		public void OnExitGame()
		{
			SceneManager.LoadScene("Title");
		}

		/// <summary>
		/// Cycles the stage 0→1→2→3→0 and applies its slot options without restarting play.
		/// </summary>
		public void OnNextStage()
		{
			_stage = (_stage + 1) % 4;
			ChangeOptionSlot(_stage);
		}

		void PlaySoundEffect(int type)
		{
			ELSoundManager.GetInstance().PlaySoundEffectID(_soundEffects[type]);
		}

		void PlayBGM()
		{
			ELSoundManager.GetInstance().PlayBGMID(_soundBGM);
		}

		void StopBGM()
		{
			ELSoundManager.GetInstance().Stop(ELSoundManager.VolumeType.BGM);
		}
	}
}
