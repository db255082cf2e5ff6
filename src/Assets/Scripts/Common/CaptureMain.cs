/*
 * Runs a catch minigame. ReadyGame pauses the character, the controller and the ivy, spawns a row
 * of life objects and schedules PlayGame after the Ready message. Each OnAttack call hides one
 * life object and lowers the character's random scale; when none remain, EndGame(true) runs, while
 * OnTimeUp ends the round as a loss. EndGame pauses every actor, shows the result message and
 * calls CloseBook. CloseBook saves the clear flag on a win and waits for clicks or the book
 * animation before loading the Title scene.
 */
using DG.Tweening;
using ALDAREX;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ALDAREX
{
	public class CaptureMain : MonoBehaviour
	{
		public enum GameStateS
		{
			Unknown,
			Ready,
			Play,
			Clear,
			GameOver,
		}

		[SerializeField]
		SkeletonGraphic _bookAnime;

		[SerializeField]
		ButtonEvent _clickWait;

		[SerializeField]
		[Tooltip("開始メッセージ表示待ち時間")]
		float _startDelay = 2.5f;

		[SerializeField]
		AshleyController _ashley;

		[SerializeField]
		IvyMove[] _ivy = new IvyMove[4];

		[SerializeField]
		Transform _hougyokuPosition;

		[SerializeField]
		GameObject _hougyokuPrefab;

		[SerializeField]
		RotateTriangle _controller;

		[SerializeField]
		GameObject _timeUpObject;

		[SerializeField]
		[Tooltip("勝利時にセットするフラグ名")]
		string _clearKey = "Flag1";

		[SerializeField]
		[Tooltip("Ready/Win/Lose")]
		RectTransform[] _messageObjects = new RectTransform[3];

		/// <summary>
		/// Number of life objects spawned; ChangeRandScale also measures the scale against it.
		/// </summary>
		[SerializeField]
		int _hougyokuCount = 8;

		[SerializeField]
		[Tooltip("タイマ表示用アニメーター")]
		Animator[] _timerAnimator = new Animator[3];

		[SerializeField]
		[Tooltip("タイマ速度倍率(1.0=標準速度)")]
		float _timerSpeed = 1.0f;

		[SerializeField]
		[Tooltip("効果音")]
		int _soundCatch = 2;

		[SerializeField]
		[Tooltip("BGM")]
		int _soundBGM = 101;

		[SerializeField]
		[Tooltip("0:Start/1:Clear/2:GameOver/3:WinBookClose/4:LoseBookClose")]
		int[] _soundEffects = new int[] { 10, 11, 12, 13, 15 };

		GameStateS _gameState;
		float _delayCount;
		/// <summary>
		/// Remaining life objects; it is also the index of the next one to hide.
		/// </summary>
		int _lifeCount;
		/// <summary>
		/// Spawned life objects, destroyed and rebuilt by each ReadyGame.
		/// </summary>
		List<GameObject> _lifeObject = new List<GameObject>();

		/// <summary>
		/// While false, the first click in CloseBook plays the book animation instead of loading
		/// Title.
		/// </summary>
		bool _backToTitle = true;

		void Start()
		{
			if (_clickWait != null)
			{
				_clickWait.gameObject.SetActive(false);
			}
			HideMessages();
			ReadyGame();
		}

		void Update()
		{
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
		/// Removes objects from an earlier round so list indexes match _lifeCount again.
		/// </summary>
		void DestroyLife()
		{
			foreach (var h in _lifeObject)
			{
				GameObject.Destroy(h);
			}
			_lifeObject.Clear();
			_lifeCount = 0;
		}

		void ReadyGame()
		{
			_gameState = GameStateS.Ready;

			_delayCount = 2.0f;

			DestroyLife();
			if (_ashley != null)
			{
				_ashley.SetState(AshleyController.AshleyState.Stop);
				_ashley.isPause = true;
			}
			if (_controller != null)
			{
				_controller.isPause = true;
			}
			foreach (var iv in _ivy)
			{
				iv.isLock = true;
			}

			if(_timeUpObject!=null)
            {
				_timeUpObject.SetActive(false);
            }

			// PlayGame is called from the end of this message sequence. With the defaults the
			// message appears after 2.5 s, bounces for 1.5 s and holds 0.5 s; the start sound
			// plays 1.25 s after it appears.
			if (_messageObjects[0] != null)
			{
				var rt = _messageObjects[0];
				DOVirtual.DelayedCall(_startDelay, () =>
				{
					rt.localScale = Vector3.one * 3;
					rt.gameObject.SetActive(true);
					var sc = DOTween.Sequence();
					sc.Append(rt.DOScale(1.0f, _delayCount-0.5f).SetEase(Ease.OutBounce));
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

			// With 8 objects they sit at local x 0, 0.5, … 3.5 under _hougyokuPosition.
			for (int i = 0; i < _hougyokuCount; ++i)
			{
				GameObject hougyoku = GameObject.Instantiate(_hougyokuPrefab, _hougyokuPosition);
				hougyoku.transform.localPosition = new Vector3(i * 0.5f, 0, 0);
				_lifeObject.Add(hougyoku);
			}
			_lifeCount = _hougyokuCount;
			PlayBGM();
		}

		void PlayGame()
		{
			if (_ashley != null)
			{
				_ashley.isPause = false;
				_ashley.SetState(AshleyController.AshleyState.MoveRandom);
				// At full life the scale is 1 - (8 - 8) × 0.1 = 1.0.
				ChangeRandScale(_lifeCount,true);
			}

			if (_controller != null)
			{
				_controller.isPause = false;
			}
			foreach (var iv in _ivy)
			{
				iv.isLock = false;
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
		/// On a win the timers freeze because their animators are disabled; on a loss they are
		/// hidden and the time-up object is shown. In both outcomes every actor is paused and the
		/// character is set to its Lose state.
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

			if (_controller != null)
			{
				_controller.isPause = true;
			}
			if (_ashley != null)
			{
				_ashley.SetState(AshleyController.AshleyState.Lose);
				_ashley.isPause = true;
			}
			foreach (var iv in _ivy)
			{
				iv.isLock = true;
			}

			// Shows message index 1 on a win and index 2 on a loss.
			_messageObjects[win ? 1 : 2].gameObject.SetActive(true);
			CloseBook(win);
		}

		void CloseBook(bool win)
		{
			if (win)
			{
				var cm = ConfigManager.GetInstance();
				cm?.SetSaveParam(_clearKey, 1);
				cm?.Save();
			}
			if (_clickWait != null)
			{
				if (_bookAnime != null)
				{
					_backToTitle = false;
				}
				_clickWait.gameObject.SetActive(true);
				_clickWait.ClickEvent(0);
				DOVirtual.DelayedCall(2.0f, () =>
				{
					_clickWait.ClickEvent(1, n =>
					{
						// Without a book animation the first click loads Title. Otherwise it plays
						// the book animation, and then either a second click registered 4 s later
						// or the animation's completion loads Title.
						if (_backToTitle)
						{
							_clickWait.ClickEvent(0);
							SceneManager.LoadScene("Title");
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
								_bookAnime.AnimationState.SetAnimation(0, win ? "Mbook_GameWin" : "Mbook_GameOver", false);
								_clickWait.ClickEvent(0);
								DOVirtual.DelayedCall(4f, () =>
								{
									_clickWait.ClickEvent(1, n2 =>
									{
										_clickWait.ClickEvent(0);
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

		private void AnimationState_Complete(Spine.TrackEntry trackEntry)
		{
			_clickWait.ClickEvent(0);
			SceneManager.LoadScene("Title");
		}

		/// <summary>
		/// Ends the round as a loss.
		/// </summary>
		public void OnTimeUp()
		{
			EndGame(false);
		}

		/// <summary>
		/// With 8 objects, the first call drops _lifeCount to 7 and hides index 7 (x 3.5), so
		/// objects vanish right to left. The call that reaches 0 hides index 0 and ends the round
		/// as a win.
		/// </summary>
		public void OnAttack()
		{
			ELSoundManager.GetInstance().PlaySoundEffectID(_soundCatch);

			--_lifeCount;
			if (_lifeCount >= 0)
			{
				_lifeObject[_lifeCount].SetActive(false);
				ChangeRandScale(_lifeCount,false);
			}

			if (_lifeCount <= 0)
			{
				EndGame(true);
			}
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

		/// <summary>
		/// Scale falls by 0.1 per lost life: with 8 objects, level 5 gives 0.7 and level 0 gives
		/// 0.2. When now is true the value goes to SetRandScale; otherwise it goes to
		/// SetRandScaleDelay.
		/// </summary>
		void ChangeRandScale(int level,bool now)
        {
			if (now)
			{
				_ashley.SetRandScale(1 - (_hougyokuCount - level) * 0.1f);
			}
			else
			{
				_ashley.SetRandScaleDelay(1 - (_hougyokuCount - level) * 0.1f);
			}
		}
	}
}
