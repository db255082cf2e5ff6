/*
 * Runs a swipe mini-game. Start hides the messages and calls ReadyGame, which locks input, plays
 * BGM and, after _startDelay, animates the Ready message before PlayGame unlocks the scratch area
 * and starts the timer animators. Each accepted left-right drag raises _level from 10 and shows
 * the next Spine animation until the last usable index is reached and the game is won, while
 * OnTimeUp ends it as a loss. EndGame shows the result, and CloseBook saves a flag on a win and
 * waits for taps before an optional book animation and the Title scene. _levelDelayTime, counted
 * down in Update, throttles drags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Spine.Unity;
using DG;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using DG.Tweening.Plugins;
using Spine;


namespace ALDAREX
{
	public class TearOffMain : MonoBehaviour
	{
		[SerializeField, Tooltip("ゲームモード")]
		private bool _gameMode = true;
		[SerializeField, Tooltip("開始メッセージ表示待ち時間")]
		private float _startDelay = 2.5f;
		[SerializeField, Tooltip("勝利時にセットするフラグ名")]
		private string _clearKey = "Flag1";
		[SerializeField, Tooltip("ゲーム中のアニメーション")]
		private List<string> _animeNames = new List<string>();
		[SerializeField, Tooltip("マスク名")]
		private List<string> _maskNames = new List<string>();
		[SerializeField, Tooltip("終了アニメーションIndex番号(0/1:Win, 2:Lose)")]
		private List<int> _animeClear = new List<int>();
		[SerializeField, Tooltip("ドラッグ判定距離")]
		private float _dragDistance = 10.0f;
		[SerializeField, Tooltip("切り替え待ち時間")]
		private float _upSpeedLimit = 0.5f;
		[SerializeField, Tooltip("Ready/Win/Lose")]
		private RectTransform[] _messageObjects = new RectTransform[3];
		[SerializeField, Tooltip("タイマ表示用アニメーター")]
		private Animator[] _timerAnimator = new Animator[3];
		[SerializeField, Tooltip("タイマ速度倍率(1.0=標準速度)")]
		private float _timerSpeed = 1.0f;
		[SerializeField, Tooltip("効果音")]
		private int _soundBreak = 6;
		[SerializeField, Tooltip("BGM")]
		private int _soundBGM = 101;
		[SerializeField, Tooltip("0:Start/1:Clear/2:GameOver/3:WinBookClose/4:LoseBookClose")]
		private int[] _soundEffects = new int[] { 10, 11, 12, 13, 15 };
		[SerializeField, Tooltip("ステージ毎にON/OFFするスロット指定")]
		private List<string> _optionSlotInfo = new List<string>();

		[SerializeField]
		private SkeletonGraphic _bookAnime;
		[SerializeField]
		private ButtonEvent _clickWait;
		[SerializeField]
		private ButtonEvent _scratch;
		[SerializeField]
		private GaugeBar _gauge;
		[SerializeField]
		private SkeletonAnimation _anime;
		[SerializeField]
		private GameObject _timeUpObject;


		/// <summary>
		/// Whether the next accepted tap after the result loads Title directly; it is set false
		/// when a book animation must play first.
		/// </summary>
		private bool _backToTitle = true;
		private GameStateS _gameState;
		private float _delayCount;
		private float _power;
		private float _rate;
		private int _level;
		private float _levelDelayTime;
		/// <summary>
		/// Cycled through 0..3 by OnChangeOption, so from 2 the calls give 3, 0, 1, 2.
		/// </summary>
		private int _stage = 2;


		public enum GameStateS
		{
			Unknown = 0,
			Ready,
			Play,
			Clear,
			GameOver
		}


		void Start()
		{
			if (_clickWait != null)
			{
				_clickWait.gameObject.SetActive(false);
			}
			HideMessages();

			ReadyGame();
		}

		private void HideMessages()
		{
			foreach (var r in _messageObjects)
			{
				if (r != null)
				{
					r.gameObject.SetActive(false);
				}
			}
		}

		private void ReadyGame()
		{
			_gameState = GameStateS.Ready;
			// With 2.0 the Ready scale tween lasts 1.5 s and is followed by a 0.5 s hold, and the
			// start sound plays 1.25 s after the message appears. Play therefore begins about
			// _startDelay + 2 s after Start.
			_delayCount = 2.0f;


			if (_scratch != null)
			{
				_scratch.isLock = true;
			}

			ChangeAnimation(0);
			// Level 10 is the base: drags count up from here, and SetMasks later uses _level - 10
			// as the number of accepted drags.
			_level = 10;

			_anime.state.Start += delegate (TrackEntry te) { };

			foreach (var d in _timerAnimator)
			{
				if (d != null)
				{
					d.gameObject.SetActive(true);
					d.enabled = true;
					d.SetBool("Fire", false);
				}
			}

			if (_timeUpObject != null)
			{
				_timeUpObject.SetActive(false);
			}

			// READY表示 2秒後ゲームスタート → 残り0.5秒でカウントダウン開始
			if (_messageObjects.Length > 0 && _messageObjects[0] != null)
			{
				var rt = _messageObjects[0];

				DOVirtual.DelayedCall(_startDelay, () =>
				{
					rt.localScale = Vector3.one * 3.0f;
					rt.gameObject.SetActive(true);

					var seq = DOTween.Sequence();
					// The message shrinks from the scale of 3 set above down to 1 before the hold.
					seq.Append(rt.DOScale(1.0f, _delayCount - 0.5f).SetEase(Ease.OutCubic));
					seq.AppendInterval(0.5f);
					seq.OnComplete(() =>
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
				// Without a Ready message the game starts at once and skips the start sound.
				PlayGame();
			}

			PlayBGM();
		}

		private void PlayGame()
		{
			_gameState = GameStateS.Play;

			if (_scratch != null)
			{
				_scratch.isLock = false;

				// 左右スワイプ監視
				_scratch.DragDistanceEvent(
					1,
					ButtonEvent.DragDirection.LeftRight,
					_dragDistance,
					(num, vec) =>
					{
						// The drag number and vector are ignored; OnDragMove applies its own
						// throttle.
						OnDragMove();
					});
			}


			foreach (var d in _timerAnimator)
			{
				if (d != null)
				{
					d.gameObject.SetActive(true);
					d.SetBool("Fire", true);
					d.Play("Action");
					d.speed = _timerSpeed;
				}
			}
		}




		/// <summary>
		/// A win freezes the timers by disabling their animators, while a loss hides them and shows
		/// the time-up object. _messageObjects needs entries 1 and 2, and _animeClear needs three
		/// entries.
		/// </summary>
		private void EndGame(bool win)
		{
			StopBGM();

			if (win)
			{
				// Win
				PlaySoundEffect(1);

				foreach (var d in _timerAnimator)
				{
					if (d != null)
					{
						d.enabled = false;
					}
				}
			}
			else
			{
				// Lose
				PlaySoundEffect(2);
				foreach (var d in _timerAnimator)
				{
					if (d != null)
					{
						d.gameObject.SetActive(false);
					}
				}

				if (_timeUpObject != null)
				{
					_timeUpObject.SetActive(true);
				}
			}

			// 操作禁止
			if (_scratch != null)
			{
				_scratch.isLock = true;
				_scratch.DisableEvents();
				_scratch.gameObject.SetActive(false);
			}

			// Win/Lose
			_messageObjects[win ? 1 : 2].gameObject.SetActive(true);


			// アニメ
			if (win)
			{
				ChangeAnimation(_animeClear[0], _animeClear[1]);
			}
			else
			{
				ChangeAnimation(_animeClear[2]);
				// One mask per accepted drag is cleared: at _level 13, after three drags, masks
				// 0..2 become transparent.
				SetMasks(_level - 10);
			}

			_gameState = win ? GameStateS.Clear : GameStateS.GameOver;


			CloseBook(win);
		}

		// 本を閉じる
		private void CloseBook(bool win)
		{
			// Only a win writes _clearKey as 1 and saves, and the null-conditional calls skip both
			// when no ConfigManager instance exists.
			if (win)
			{
				var config = SingletonMonoBehaviour<ConfigManager>.GetInstance();
				config?.SetSaveParam(_clearKey, 1);
				config?.Save();
			}

			// Taps are accepted only after 2 s. Without a book animation that tap loads Title.
			// With one, the tap plays the win or lose book animation and sound, the lose sound
			// delayed by 1 s, and Title then loads on a tap accepted 4 s later or when the
			// animation completes, whichever comes first.
			if (_clickWait != null)
			{
				if (_bookAnime != null)
				{
					_backToTitle = false;
				}
				_clickWait.gameObject.SetActive(true);
				// タップ有効
				_clickWait.ClickEvent(0, null);

				DOVirtual.DelayedCall(2.0f, () =>
				{
					// タップ受け付け
					_clickWait.ClickEvent(1, delegate (int n)
					{
						if (_backToTitle)
						{
							_clickWait.ClickEvent(0, null);
							SceneManager.LoadScene("Title");
						}
						else
						{
							if (_bookAnime != null)
							{
								// 本アニメーション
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
								_bookAnime.AnimationState.SetAnimation(0, win ? "Mbook_GameWin" : "Mbook_GameOver", false);
								_clickWait.ClickEvent(0, null);

								DOVirtual.DelayedCall(4.0f, () =>
								{
									_clickWait.ClickEvent(1, delegate (int n2)
									{
										_clickWait.ClickEvent(0, null);
										SceneManager.LoadScene("Title");
									});
								});

								_bookAnime.AnimationState.Complete += AnimationState_Complete;
							}
						}
					});
				});
			}
		}

		private void AnimationState_Complete(TrackEntry trackEntry)
		{
			_clickWait.ClickEvent(0, null);
			SceneManager.LoadScene("Title");
		}

		void Update()
		{
			// Update only counts down the drag throttle during play and clamps it at 0.
			if (_gameState == GameStateS.Play)
			{
				// 連打させない為の猶予時間
				if (_levelDelayTime > 0.0f)
				{
					_levelDelayTime -= Time.deltaTime;
					if (_levelDelayTime <= 0.0f)
					{
						_levelDelayTime = 0.0f;
					}
				}
			}
		}

		private void ChangeAnimation(int num, int num2 = -1)
		{
			if (_anime != null)
			{
				// With num2 below 0, num loops; otherwise num plays once and num2 is queued to
				// loop after it. Only num is checked against the list.
				if (_animeNames.Count > 0 && num < _animeNames.Count && !string.IsNullOrEmpty(_animeNames[num]))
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

		private void SetMasks(int num)
		{
			// A count of 0 or less does nothing, and counts past _maskNames are ignored; matched
			// slots are hidden by setting their colour to clear.
			for (int i = 0; i < num; i++)
			{
				if (i < _maskNames.Count)
				{
					var slot = _anime.Skeleton.FindSlot(_maskNames[i]);
					if (slot != null)
					{
						slot.SetColor(Color.clear);
					}
				}
			}
		}

		private void ChangeOptionSlot(int stage)
		{
			// Each entry reads stage:sign:slot:attachment. For example "2:+:slotA:attB" sets slotA
			// to attB when the stage is 2, and any sign other than '+' clears that slot's
			// attachment.
			foreach (var a in _optionSlotInfo)
			{
				var s = a.Split(':');
				if (int.Parse(s[0]) == stage)
				{
					if (s[1][0] == '+')
					{
						_anime.Skeleton.SetAttachment(s[2], s[3]);
					}
					else
					{
						_anime.Skeleton.SetAttachment(s[2], null);
					}
				}
			}
		}

		public void OnTimeUp()
		{
			EndGame(win: false);
		}

		public void OnChangeSpeed(float sp)
		{
		}


		// ドラッグで切り替え
		private void OnDragMove()
		{
			// 猶予時間中
			if(_levelDelayTime > 0.0f)
			{
				return;
			}

			// The break sound plays for every drag that passes the throttle, including the one
			// that wins.
			SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundBreak);

			if (_gameMode)
			{
				// ゲームモード

				// 変化
				++_level;
				// With 15 names, drags raise _level through 11, 12 and 13, each playing once
				// before looping _level - 8 (3, 4, 5). The drag reaching 14 ends the game instead
				// of showing animation 14.
				if (_level >= _animeNames.Count - 1)
				{
					EndGame(true);
				}
				else
				{
					ChangeAnimation(_level, _level - 8);
					_levelDelayTime = _upSpeedLimit;
				}
			}
			else
			{
				// くりかえし表示モード
				if (_level < _animeNames.Count - 1)
				{
					++_level;
					ChangeAnimation(_level, _level - 8);
					_levelDelayTime = _upSpeedLimit / 2.0f;
				}
			}
		}


		private void PlaySoundEffect(int type)
		{
			SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundEffects[type]);
		}

		private void PlayBGM()
		{
			SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlayBGMID(_soundBGM);
		}

		private void StopBGM()
		{
			SingletonMonoBehaviour<ELSoundManager>.GetInstance().Stop(ELSoundManager.VolumeType.BGM);
		}


		public void OnGameExit()
		{
			SceneManager.LoadScene("Title");
		}

		public void OnResetGame()
		{
			// Resets the animation and level only; masks, game state and input lock stay as they
			// are.
			ChangeAnimation(0);

			_level = 10;
		}

		public void OnChangeOption()
		{
			_stage += 1;
			_stage = _stage % 4;
			ChangeOptionSlot(_stage);
		}
	}
}
