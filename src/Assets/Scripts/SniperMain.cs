/*
 * Runs a staged shooting minigame. ReadyGame resets the round: it rebuilds the row of life
 * markers, pauses the character and target controller, and on the first stage plays a ready
 * message before PlayGame releases them and starts the timer animators. The outside callbacks
 * OnAttack and OnTimeUp move the state: each hit hides one marker, clearing them all ends the
 * round as a win, and running out of time ends it as a loss. EndGame then stops the music, shows a
 * message, and hands over to CloseBook. CloseBook chains button prompts and book animations
 * through DOTween delayed calls and ends in GoNextStage, which either readies the next stage or
 * loads the Title scene.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace ALDAREX
{
    public class SniperMain : MonoBehaviour
    {
        /// <summary>
        /// 難易度
        /// </summary>
        public enum GameStyle
        {
            [InspectorName("簡単")]EASY,
            [InspectorName("難しい")]HARD,
        }
        /// <summary>
        /// EASY removes two markers instead of one and cuts the controller's shotInterval to 0.75
        /// of its default.
        /// </summary>
        [SerializeField, Tooltip("難易度")]
        GameStyle _style;
        [SerializeField, Tooltip("開始メッセージ表示待ち時間")]
        float _startDelay = 2.5f;

        [SerializeField]
        Spine.Unity.SkeletonGraphic _bookAnime = null;

        [SerializeField, Tooltip("勝利時にセットするフラグ名")]
        string _clearKey = "Flag1";

        [SerializeField]
        ButtonEvent _clickWait = null;

        [SerializeField]
        AshleyController _ashley = null;
        /// <summary>
        /// EndGame reads index 3 after a win before the third, index 1 after the third win and
        /// index 2 after a loss, while ReadyGame shows index 0 only on stage 0.
        /// </summary>
        [SerializeField, Tooltip("Ready/Win/Lose")]
        RectTransform[] _messageObjects = new RectTransform[3];

        [SerializeField]
        Transform _hougyokuPosition = null;
        [SerializeField]
        GameObject _hougyokuPrefab = null;
        /// <summary>
        /// Markers created by InitLife, kept in creation order so that OnAttack can hide them by
        /// the remaining count.
        /// </summary>
        List<GameObject> _lifeObject = new List<GameObject>();
        [SerializeField]
        int _hougyokuCount = 8;

        [SerializeField]
        RotateTriangle _controller = null;
        [SerializeField, Tooltip("タイマ表示用アニメーター")]
        Animator[] _timerAnimator = new Animator[3];
        [SerializeField, Tooltip("タイマ速度倍率(1.0=標準速度)")]
        float _timerSpeed = 1.0f;
        /// <summary>
        /// These are IDs passed to ELSoundManager, with each position meaning what its tooltip
        /// says.
        /// </summary>
        [SerializeField, Tooltip("0:Shot/1:Hit")]
        int[] _soundShot = new int[] { 4, 5 };
        [SerializeField, Tooltip("BGM")]
        int _soundBGM = 101;
        [SerializeField, Tooltip("0:Start/1:Clear/2:GameOver/3:WinBookClose/4:LoseBookClose")]
        int[] _soundEffects = new int[] { 10, 11, 12, 13, 15 };

        [SerializeField]
        GameObject _timeUpObject;

        public enum GameStateS
        {
            Unknown,
            Ready,      // 準備中
            Play,       // ゲーム中
            Clear,      // 勝利
            GameOver    // ゲーム終了
        }

        GameStateS _gameState;
        /// <summary>
        /// ReadyGame sets this to 2 seconds; it is the length of the ready message's scale-and-hold
        /// animation.
        /// </summary>
        float _delayCount;
        int _lifeCount;     // 残り的数

        bool _backToTitle = true; //CloseBook画面で最後にスタートボタン押す処理で使用
        /// <summary>
        /// Number of stages cleared, raised only on a win; reaching 3 finishes the game.
        /// </summary>
        int _stage;

        void Start()
        {
            _stage = 0;
            // The button stays hidden until CloseBook shows it at the end of a round.
            if (_clickWait != null)
            {
                _clickWait.gameObject.SetActive(false);
            }

            HideMessages();
            ReadyGame();
        }

        // Update is called once per frame
        void Update()
        {

        }

        void HideMessages()
        {
            foreach (var m in _messageObjects)
            {
                if (m != null)
                {
                    m.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// ライフゲージ非表示
        /// </summary>
        void DestroyLife()
        {
            foreach (var l in _lifeObject)
            {
                // Destroy only takes effect at the end of the frame, but the list and count are
                // cleared at once, so InitLife can refill them in the same call.
                Destroy(l);
            }
            _lifeObject.Clear();
            _lifeCount = 0;
        }

        /// <summary>
        /// ライフゲージ表示
        /// </summary>
        /// <param name="count"></param>
        void InitLife(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                var inst = Instantiate(_hougyokuPrefab, _hougyokuPosition);
                // Markers sit 0.5 units apart along local x, so five markers land at 0, 0.5, 1.0,
                // 1.5 and 2.0.
                inst.transform.localPosition = new Vector3(i * 0.5f, 0.0f, 0.0f);
                _lifeObject.Add(inst);
            }
        }

        /// <summary>
        /// ゲーム準備
        /// </summary>
        void ReadyGame()
        {
            _gameState = GameStateS.Ready;
            // With 2 seconds, the message shrinks from scale 3 to 1 over 1.5 s and holds for 0.5 s
            // before PlayGame runs. The start sound plays 1.25 s after the message appears, and
            // all of this begins _startDelay after ReadyGame.
            _delayCount = 2.0f;

            // ライフゲージ削除
            DestroyLife();

            // アシュレー停止
            if (_ashley != null)
            {
                _ashley.SetState(AshleyController.AshleyState.Stop);
                _ashley.isPause = true;
            }

            // タイマ初期化
            if (_controller != null)
            {
                _controller.isPause = true;
            }
            foreach (var t in _timerAnimator)
            {
                if (t != null)
                {
                    t.gameObject.SetActive(true);
                    t.enabled = true;
                    t.SetBool("Fire", false);
                    t.Play("Stop");
                }
            }
            if (_timeUpObject != null)
            {
                _timeUpObject.SetActive(false);
            }

            // メッセージ表示
            if (_stage == 0)
            {
                if (_messageObjects[0] != null)
                {
                    var rt = _messageObjects[0];
                    DOVirtual.DelayedCall(_startDelay, () => {
                        rt.localScale = Vector3.one * 3.0f;
                        rt.gameObject.SetActive(true);
                        Sequence seq = DOTween.Sequence();
                        seq.Append(rt.DOScale(1.0f, _delayCount - 0.5f).SetEase(Ease.OutCubic));
                        seq.AppendInterval(0.5f).OnComplete(() => {
                            rt.gameObject.SetActive(false);
                            PlayGame();
                        });
                        DOVirtual.DelayedCall(_delayCount - 0.75f, () => {
                            PlaySoundEffect(0);
                        });
                    });
                }
            }
            else
            {
                // Later stages skip the ready message and start after a fixed 1 second.
                DOVirtual.DelayedCall(1.0f, () => {
                    PlayGame();
                });
            }

            // ライフゲージ表示
            int life = _hougyokuCount;
            // Marker count example with 8 markers: EASY on stage 0 gives 8-2-2=4, HARD on stage 0
            // gives 8-1-2=5, EASY on stage 1 gives 8-2-1=5, and HARD on stage 2 gives 7.
            if (_style == GameStyle.EASY)
            {
                life -= 2;
            }
            else
            {
                --life;
            }
            if (_stage == 0)
            {
                life -= 2;
            }
            else if (_stage == 1)
            {
                life -= 1;
            }
            InitLife(life);
            // This is set after InitLife because DestroyLife zeroes it, and it must match the list
            // size for OnAttack's indexing.
            _lifeCount = life;

            // 的の速度設定
            if (_style == GameStyle.EASY)
            {
                _controller.shotInterval = _controller.defaultInterval * 0.75f;
            }
            else
            {
                _controller.shotInterval = _controller.defaultInterval;
            }

            PlayBGM();
        }

        /// <summary>
        /// ゲーム開始
        /// </summary>
        void PlayGame()
        {
            _gameState = GameStateS.Play;

            // アシュレー開始
            if (_ashley != null)
            {
                _ashley.isPause = false;
                _ashley.SetState(AshleyController.AshleyState.MoveHorizontal);
            }

            // タイマ開始
            if (_controller != null)
            {
                _controller.isPause = false;
            }
            foreach (var t in _timerAnimator)
            {
                if (t != null)
                {
                    t.gameObject.SetActive(true);
                    t.SetBool("Fire", true);
                    t.Play("Action");
                    // Speed is set after Play, so _timerSpeed scales the running Action state.
                    t.speed = _timerSpeed;
                }
            }
        }

        /// <summary>
        /// On a win the timers stay visible but their animators are disabled, freezing them in
        /// place; on a loss they are hidden and the time-up object is shown instead.
        /// </summary>
        void EndGame(bool win)
        {
            StopBGM();
            if (win)
            {
                PlaySoundEffect(1);
                _gameState = GameStateS.Clear;
                foreach (var t in _timerAnimator)
                {
                    if (t != null)
                    {
                        t.enabled = false;
                    }
                }
                // The stage is raised before the message choice and before CloseBook, so both see
                // the count including this win.
                ++_stage;
            }
            else
            {
                PlaySoundEffect(2);
                _gameState = GameStateS.GameOver;
                foreach (var t in _timerAnimator)
                {
                    if (t != null)
                    {
                        t.gameObject.SetActive(false);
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
                _ashley.SetState(win ? AshleyController.AshleyState.Win : AshleyController.AshleyState.Lose);
                _ashley.isPause = true;
            }
            if (win)
            {
                // For example, the first win makes _stage 1 and shows index 3, while the third win
                // makes it 3 and shows index 1.
                int index = (_stage < 3) ? 3 : 1;
                _messageObjects[index].gameObject.SetActive(true);
            }
            else
            {
                _messageObjects[2].gameObject.SetActive(true);
            }

            CloseBook(win);
        }

        void GoNextStage()
        {
            // Removing the Complete handler first keeps the GameOk2 animation from calling
            // GoNextStage again once it finishes.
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
                // A final win or any loss plays the confirm sound and returns to the title scene.
                _clickWait.ClickEvent(0, null); // 決定音用
                UnityEngine.SceneManagement.SceneManager.LoadScene("Title");
            }
        }

        /// <summary>
        /// 絵本を閉じる
        /// </summary>
        /// <param name="win"></param>
        void CloseBook(bool win)
        {
            // クリアフラグを立てる
            if (win && _stage >= 3)
            {
                // The clear flag is saved only after the third win; the null-conditional calls
                // skip saving when no ConfigManager instance is returned.
                var config = SingletonMonoBehaviour<ConfigManager>.GetInstance();
                config?.SetSaveParam(_clearKey, 1);
                config?.Save();
            }

            if (_clickWait != null)
            {
                // A win before the third waits 1 s with a pauseWait of 2, while a loss or the
                // final win waits 2 s with a pauseWait of -1.
                float time = (win && _stage < 3) ? 1.0f : 2.0f;
                // 汎用ボタン(スタート)表示/決定SE再生
                float pauseWait = (win && _stage < 3) ? 2.0f : -1.0f;
                if (_bookAnime != null)
                {
                    // Clearing this means the first confirm plays a book animation, and only a
                    // later confirm advances.
                    _backToTitle = false;
                }
                _clickWait.gameObject.SetActive(true);
                _clickWait.ClickEvent(0, null);
                DOVirtual.DelayedCall(time, () => {
                    // The handler first calls ClickWithTimer again with a null callback, then
                    // branches on _backToTitle.
                    _clickWait.ClickWithTimer(1, pauseWait, (int n, bool b) => {
                        _clickWait.ClickWithTimer(1, -1.0f, null, null);
                        // With no book animation assigned, _backToTitle stays true and the round
                        // advances at once.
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
                                    // The lose book-close sound is delayed by 1 second, while the
                                    // win sound plays at once.
                                    DOVirtual.DelayedCall(1.0f, () => {
                                        PlaySoundEffect(4);
                                    });
                                }
                                _backToTitle = true;
                                // A win before the third plays GameOk1, the third win plays
                                // GameWin and a loss plays GameOver.
                                string animeName = win && _stage < 3 ? "Mbook_GameOk1" : win ? "Mbook_GameWin" : "Mbook_GameOver";
                                _bookAnime.AnimationState.SetAnimation(0, animeName, false);
                                _clickWait.ClickEvent(0, null);
                                // Except after the final win, the button is armed again after 4
                                // seconds to call GoNextStage; the Complete handler added below
                                // also calls GoNextStage when the animation ends.
                                if (!win || _stage < 3)
                                {
                                    DOVirtual.DelayedCall(4.0f, () => {
                                        _clickWait.ClickEvent(1, (n2) => {
                                            GoNextStage();
                                        });
                                    });
                                }
                                _bookAnime.AnimationState.Complete += AnimationState_Complete;
                            }
                        }
                    }, null);
                });
            }
        }

        void AnimationState_Complete(Spine.TrackEntry trackEntry)
        {
            // Any completed track on the book skeleton advances, which is why GoNextStage removes
            // this handler before starting GameOk2.
            GoNextStage();
        }

        /// <summary>
        /// タイマー終了
        /// </summary>
        public void OnTimeUp()
        {
            // The state guard stops a timer that fires after a win or a repeated call from ending
            // the round again.
            if (_gameState != GameStateS.Play) return;
            EndGame(false);
        }

        /// <summary>
        /// 玉の発射
        /// </summary>
        public void OnShot()
        {
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundShot[0]);
        }

        /// <summary>
        /// 的の列と攻撃対象が一致
        /// </summary>
        public void OnAttack()
        {
            if (_gameState != GameStateS.Play) return;
            // 的が攻撃対象と一致した
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundShot[1]);
            // The count is lowered before indexing, so with 4 remaining the hit hides element 3,
            // the marker created last.
            --_lifeCount;

            // This keeps the index in range if the count is already zero.
            if (_lifeCount >= 0)
            {
                _lifeObject[_lifeCount].SetActive(false);
            }

            // The round ends as a win when the count reaches zero; EndGame sets the state to
            // Clear, so later OnAttack calls return early.
            if (_lifeCount <= 0)
            {
                EndGame(true);
            }
        }

        void PlaySoundEffect(int type)
        {
            // The type is an index into _soundEffects, following the order in its tooltip.
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundEffects[type]);
        }

        void PlayBGM()
        {
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlayBGMID(_soundBGM);
        }

        void StopBGM()
        {
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().Stop(ELSoundManager.VolumeType.BGM);
        }
    }
}
