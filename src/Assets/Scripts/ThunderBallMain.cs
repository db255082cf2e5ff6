/*
 * Runs a three-stage mini game in which clicked balls cut gems, with progress driven by tween
 * callbacks, clicks and the public On methods rather than Update. ReadyGame resets the gems, timer
 * animators, time-up object and AshleyController for a stage. After a delay PlayGame switches to
 * Play, the only state in which OnAttack and OnTimeUp act. Each cut calls OnAttack, which hides
 * one gem and calls EndGame(true) when none remain, while OnTimeUp calls EndGame(false). EndGame
 * shows a result message, and CloseBook waits on clicks and the book animation before GoNextStage
 * either runs ReadyGame again or loads the Title scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Spine;

namespace ALDAREX
{
    /// <summary>
    /// 雷球ミニゲームのコントローラ.
    /// </summary>
    public class ThunderBallMain : MonoBehaviour
    {
        /// <summary>
        /// 難易度.
        /// </summary>
        public enum GameStyle
        {
            EASY = 0,
            HARD
        }

        /// <summary>
        /// ゲームの状態.
        /// </summary>
        public enum GameStateTB
        {
            Unknown = 0,
            Ready,
            Play,
            Clear,
            GameOver
        }

        /// <summary>
        /// HARD keeps one more gem than EASY and passes a different set of shot parameters to the
        /// AshleyController in PlayGame.
        /// </summary>
        [SerializeField, Tooltip("難易度")]
        private GameStyle _style = GameStyle.EASY;

        /// <summary>
        /// Seconds before the first-stage start message appears; the message sequence then takes
        /// _delayCount seconds more.
        /// </summary>
        [SerializeField, Tooltip("開始メッセージ表示待ち時間")]
        private float _startDelay = 2.5f;

        /// <summary>
        /// Save key that CloseBook sets to 1 only after the final stage is cleared.
        /// </summary>
        [SerializeField, Tooltip("勝利時にセットするフラグ名")]
        private string _clearKey = "Flag1";

        [SerializeField]
        private Spine.Unity.SkeletonGraphic _bookAnime;

        [SerializeField]
        private ButtonEvent _clickWait;

        /// <summary>
        /// Index 0 is the start message; EndGame shows index 2 on a loss and index 3 or 1 on a win,
        /// picked by the stage.
        /// </summary>
        [SerializeField, Tooltip("Ready/Win/Lose")]
        private RectTransform[] _messageObjects = new RectTransform[3];

        [SerializeField, Tooltip("タイマ表示用アニメーター")]
        private Animator[] _timerAnimator = new Animator[3];

        [SerializeField]
        private AshleyController _ashley;

        /// <summary>
        /// Base gem count, before ReadyGame subtracts for difficulty and stage.
        /// </summary>
        [SerializeField]
        private int _hougyokuCount = 8; //  宝玉の数

        [SerializeField]
        private GameObject _timeUpObject;

        [SerializeField]
        private Transform _hougyokuPosition;

        [SerializeField]
        private GameObject _hougyokuPrefab;

        [SerializeField, Tooltip("切断効果音")]
        private int _soundCut = 2;

        [SerializeField, Tooltip("BGM")]
        private int _soundBGM = 101;

        [SerializeField, Tooltip("0:Start/1:Clear/2:GameOver/3:WinBookClose/4:LoseBookClose")]
        private int[] _soundEffects = new int[] { 10, 11, 12, 13, 15 };

        /// <summary>
        /// ゲームの状態.
        /// </summary>
        private GameStateTB _gameState = GameStateTB.Unknown;

        /// <summary>
        /// 開始メッセージ時の待機カウンタ.
        /// </summary>
        private float _delayCount = 0f;

        /// <summary>
        /// 宝玉オブジェクト.
        /// </summary>
        private List<GameObject> _lifeObject = new List<GameObject>();

        /// <summary>
        /// 宝玉カウンタ.
        /// </summary>
        private int _lifeCount = 0;

        /// <summary>
        /// 結果表示を見て戻るかどうか.
        /// </summary>
        private bool _backToTitle = true;

        /// <summary>
        /// ゲームステージ.
        /// </summary>
        private int _stage = 0;

        /// <summary>
        /// 開始処理.
        /// </summary>
        private void Start()
        {
            // Stage 0 is the first stage; it alone shows the start message and gets the fewest
            // gems.
            _stage = 0;
            
            //  クリック待ち処理は最初は非表示
            if(_clickWait != null)
            {
                _clickWait.gameObject.SetActive(false);
            }

            HideMessages();

            //  ゲームスタート処理
            ReadyGame();
        }

        /// <summary>
        /// Left empty because state changes come only from callbacks and the public On methods.
        /// </summary>
        private void Update()
        {
        }

        /// <summary>
        /// メッセージパネルを全非表示にする.
        /// </summary>
        private void HideMessages()
        {
            foreach (var item in _messageObjects)
            {
                if (item != null)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 宝玉を破棄する.
        /// </summary>
        private void DestroyLife()
        {
            foreach (var item in _lifeObject)
            {
                Destroy(item);
            }

            _lifeObject.Clear();
            // The count is reset along with the list so OnAttack never indexes gems that were
            // destroyed.
            _lifeCount = 0;
        }

        /// <summary>
        /// 宝玉を生成する.
        /// </summary>
        /// <param name="count">個数.</param>
        private void InitLife(int count)
        {
            float px = 0.5f;

            for (int i = 0; i < count; i++)
            {
                GameObject _hougyoku = Instantiate(_hougyokuPrefab, _hougyokuPosition);
                // Gems sit in a row 0.5 units apart under _hougyokuPosition, so the fourth one (i
                // = 3) is at local x 1.5.
                _hougyoku.transform.localPosition = new Vector3(i * px, 0f, 0f);

                _lifeObject.Add(_hougyoku);
            }
        }

        /// <summary>
        /// ゲームの初期化.
        /// </summary>
        private void ReadyGame()
        {
            _gameState = GameStateTB.Ready;
            // Also sets the timing of the start sequence: the message shrinks for 1.5 s and holds
            // for 0.5 s, and the start sound fires 1.25 s after the message appears.
            _delayCount = 2.0f;

            //	宝玉を全削除する.
            DestroyLife();

            //  アシュリー
            if (_ashley != null)
            {
                _ashley.SetState(AshleyController.AshleyState.Stop);
                // The AshleyController stays paused until PlayGame releases it.
                _ashley.isPause = true;
            }

            //	タイマのアニメーションを開始する.
            foreach (var animator in _timerAnimator)
            {
                if (animator != null)
                {
                    animator.gameObject.SetActive(true);
                    animator.enabled = true;
                    // EndGame may have disabled these animators or hidden their objects, so both
                    // are restored before the timers are put back in the Stop state with Fire off.
                    animator.SetBool("Fire", false);
                    animator.Play("Stop");
                }
            }

            //  タイムアップ
            if(_timeUpObject != null)
            {
                _timeUpObject.SetActive(false);
            }

            //  1ステージ目だけ開始メッセージを表示する.
            if (_stage == 0)
            {
                if (_messageObjects[0] != null)
                {
                    var _message = _messageObjects[0];

                    //  開始メッセージ表示
                    DOVirtual.DelayedCall(_startDelay, () =>
                    {
                        // The message starts at three times its size and shrinks to normal before
                        // the sequence end hides it.
                        _message.localScale = Vector3.one * 3f;
                        _message.gameObject.SetActive(true);

                        Sequence seq = DOTween.Sequence();
                        seq.Append(_message.DOScale(1f, _delayCount - 0.5f)
                           .SetEase(Ease.OutSine));

                        seq.AppendInterval(0.5f);

                        //  完了したら非表示にしてゲーム開始を呼ぶ
                        seq.OnComplete(() =>
                        {
                            _message.gameObject.SetActive(false);
                            // On the first stage PlayGame runs only from here, so with the
                            // defaults Play begins 4.5 seconds after ReadyGame.
                            PlayGame();
                        });

                        //  スタートの効果音
                        DOVirtual.DelayedCall(_delayCount - 0.75f, () => { PlaySoundEffect(0); },true);
                    }, true);
                }
            }
            else
            {
                // Later stages skip the message and start after one second; the trailing true
                // makes these delays ignore Time.timeScale.
                DOVirtual.DelayedCall(1f, () => { PlayGame(); }, true);
            }

            //	宝玉、雷球の初期化
            int _num = _hougyokuCount;
            if (_style == GameStyle.EASY)
            {
                _num--;     //  イージーは1つ少ない
            }

            if (_stage == 0)    //  1ステージ目は2つ少なくなる
            {
                _num -= 2;
            }
            else if(_stage == 1)
            {
                _num--; //  2ステージは1つ少なくなる
            }

            // Worked counts with the default 8: EASY stage 0 gives 5, EASY stage 1 gives 6, HARD
            // stage 1 gives 7, and HARD from stage 2 on gives 8.
            InitLife(_num);

            //	カウントをセット.
            _lifeCount = _num;

            //  BGM再生
            PlayBGM();
        }

        /// <summary>
        /// ゲームスタート時の処理.
        /// </summary>
        private void PlayGame()
        {
            //  アシュリー
            if (_ashley != null)
            {
                _ashley.isPause = false;

                //  生成モードに変更
                _ashley.SetState(AshleyController.AshleyState.Shot);

                //  ゲームタイプによってアシュリーの動作パラメータを変える
                if(_style == GameStyle.HARD)
                {
                    _ashley.ShotParam(1, 4f, 1.5f, 2f, 3f, 6f);
                }
                else
                {
                    _ashley.ShotParam(0, 4f, 0f, 0f, 0f, 0f);
                }
            }

            //	タイマのアニメーションを開始する.
            foreach (var animator in _timerAnimator)
            {
                if (animator != null)
                {
                    animator.gameObject.SetActive(true);
                    // Fire on and the Action state start the countdown display that ReadyGame had
                    // stopped.
                    animator.SetBool("Fire", true);
                    animator.Play("Action");
                }
            }

            //  ゲーム状態変更
            _gameState = GameStateTB.Play;
        }

        /// <summary>
        /// ゲームエンド時の処理.
        /// </summary>
        private void EndGame(bool win)
        {
            //  BGM停める
            StopBGM();

            //  アシュリー
            if (_ashley != null)
            {
                _ashley.SetState(win ? AshleyController.AshleyState.Win : AshleyController.AshleyState.Lose);
                _ashley.isPause = true;
            }

            if (win)
            {
                _gameState = GameStateTB.Clear;

                //  勝利の効果音
                PlaySoundEffect(1);

                //	Winの方は止まって動かなくしよっかね.
                foreach (var animator in _timerAnimator)
                {
                    if (animator != null)
                    {
                        // Disabling the animators freezes the timers at their current frame;
                        // ReadyGame re-enables them for the next stage.
                        animator.enabled = false;
                    }
                }

                // Incremented before the message choice and CloseBook read it, so clearing stage 2
                // makes _stage 3, the final-clear case.
                _stage++;    //  ステージを増やす
            }
            else
            {
                _gameState = GameStateTB.GameOver;

                //  ゲームオーバーの効果音
                PlaySoundEffect(2);

                //	いっそ消すか...
                foreach (var animator in _timerAnimator)
                {
                    if (animator != null)
                    {
                        // A loss hides the timers and shows the time-up object instead.
                        animator.gameObject.SetActive(false);
                    }
                }

                if (_timeUpObject != null)
                {
                    _timeUpObject.SetActive(true);
                }
            }

            //  ゲームエンド用のメッセージ表示
            if (win)
            {
                //  途中のステージと最終ステージで表示を変える
                int _num = _stage < 3 ? 3 : 1;

                // With _stage already incremented, clearing stage 0 or 1 shows message 3 and
                // clearing stage 2 shows message 1.
                _messageObjects[_num].gameObject.SetActive(true);
            }
            else
            {
                _messageObjects[2].gameObject.SetActive(true);
            }

            //  本を閉じる
            CloseBook(win);
        }

        /// <summary>
        /// 次のステージに行くかタイトルに戻る.
        /// </summary>
        private void GoNextStage()
        {
            // Only a cleared non-final stage continues; a loss or the final clear returns to the
            // Title scene.
            if (_gameState == GameStateTB.Clear && _stage < 3)
            {
                //	クリック待機用を非アクティブ
                if (_clickWait != null)
                {
                    _clickWait.gameObject.SetActive(false);
                }

                if (_bookAnime != null)
                {
                    // The Complete handler that CloseBook adds is removed before the next book
                    // animation plays, so that animation's end does not call GoNextStage again and
                    // handlers do not pile up across stages.
                    _bookAnime.AnimationState.Complete -= AnimationState_Complete;
                    _bookAnime.AnimationState.SetAnimation(0, "Mbook_GameOk2", false);
                }

                HideMessages();

                //  ゲームスタート処理
                ReadyGame();
            }
            else
            {
                _clickWait.ClickEvent(0, null);

                //  タイトルに戻る
                SceneManager.LoadScene("Title");
            }
        }

        /// <summary>
        /// 結果を伝える本を閉じる処理.
        /// </summary>
        private void CloseBook(bool win)
        {
            //  勝ったところで最後はフラグをセット
            if (win && _stage >= 3)
            {
                // The clear flag is written and saved only once the third stage is cleared; a
                // missing ConfigManager just skips saving.
                ConfigManager _config = SingletonMonoBehaviour<ConfigManager>.GetInstance();
                if (_config != null)
                {
                    _config.SetSaveParam(_clearKey, 1);
                    _config.Save();
                }
            }

            //  この後クリックを受け付ける
            if (_clickWait != null)
            {
                //  途中のステージで勝ったらすぐに受け付ける
                float _second = (win && _stage < 3) ? 0.1f : 2.0f;

                //  待ち時間つき受付
                float pauseWait = (win && _stage < 3) ? 2.0f : -1f;

                //	表示アニメ用
                if (_bookAnime != null)
                {
                    //  しばらく受け付けない
                    _backToTitle = false;
                }

                //  ディレイ付き受付
                _clickWait.gameObject.SetActive(true);
                // An intermediate win waits 0.1 s before the timed click wait and passes 2.0 to
                // it; a loss or the final win waits 2 s and passes -1.
                _clickWait.ClickEvent(0, null);
                DOVirtual.DelayedCall(_second, () =>
                {
                    _clickWait.ClickWithTimer(1, pauseWait, (n, b) =>
                    {
                        _clickWait.ClickWithTimer(1, -1f, null, null);

                        //	選択の本を閉じる表示がなかったら
                        if (_backToTitle)
                        {
                            //  即次に
                            GoNextStage();
                            // Without a book animation _backToTitle is never cleared, so the first
                            // accepted click goes straight to GoNextStage.
                            return;
                        }

                        //  この後次のイベントで本が開くので少し待ったら画面を外す
                        if (_bookAnime != null)
                        {
                            //  勝敗で効果音を変える
                            if (win)
                            {
                                PlaySoundEffect(3);
                            }
                            else
                            {
                                // On a loss the book-close sound comes one second after the click;
                                // on a win it plays at once.
                                DOVirtual.DelayedCall(1f, () =>
                                {
                                    PlaySoundEffect(4);
                                },true);
                            }

                            // Set back so a later run of this callback skips the book and goes
                            // straight to GoNextStage.
                            _backToTitle = true;

                            //  最後で分類
                            string _animeName = win ?
                                ((_stage < 3) ? "Mbook_GameOk1" : "Mbook_GameWin") :
                                "Mbook_GameOver";

                            // A clear of stage 0 or 1 plays Mbook_GameOk1, the final clear
                            // Mbook_GameWin, and a loss Mbook_GameOver.
                            _bookAnime.AnimationState.SetAnimation(0, _animeName, false);
                            _clickWait.ClickEvent(0, null);

                            //  しばらく待ったらクリックで次に進む
                            if (!win || (_stage < 3))
                            {
                                // Except after the final clear, a click accepted four seconds
                                // later also calls GoNextStage, besides the animation-end handler.
                                DOVirtual.DelayedCall(4f, () =>
                                {
                                    _clickWait.ClickEvent(1, (n2) =>
                                    {
                                        GoNextStage();
                                    });
                                }, true);
                            }

                            // Subscribed after SetAnimation, so the end of the chosen result
                            // animation calls GoNextStage; GoNextStage removes it again when it
                            // continues to the next stage.
                            _bookAnime.AnimationState.Complete += AnimationState_Complete;
                        }
                    }, null);
                }, true);
            }
        }

        /// <summary>
        /// 本の表示アニメの切り替え処理.
        /// </summary>
        private void AnimationState_Complete(TrackEntry trackEntry)
        {
            //	しまう最後が終わったら
            GoNextStage();
        }

        /// <summary>
        /// ショットされた雷球が成功したときの処理.
        /// ※雷球から呼ばれる.
        /// </summary>
        public void OnAttack()
        {
            // Hits outside Play are ignored, which covers the start delay and stops hits after a
            // win from counting.
            if (_gameState != GameStateTB.Play)
                return;

            //  切断の効果音
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundCut);

            _lifeCount--;
            if (_lifeCount >= 0)
            {
                // Gems are hidden from the last one created backwards; with 5 gems the first hit
                // hides index 4, and the fifth hides index 0 and ends the stage as a win.
                _lifeObject[_lifeCount].SetActive(false);
            }

            if (_lifeCount <= 0)
            {
                EndGame(true);
            }
        }

        /// <summary>
        /// タイムアップ時の処理.
        /// </summary>
        public void OnTimeUp()
        {
            // Only a running stage can be lost, so a time-up after a win changes nothing.
            if (_gameState != GameStateTB.Play)
                return;

            //	ゲームを終了させる.
            EndGame(false);
        }

        /// <summary>
        /// ゲームを終了する.
        /// </summary>
        public void OnExitGame()
        {
            // シーン遷移を行うので外部位置で停止する必要は無し.
            SceneManager.LoadScene("Title");
        }

        /// <summary>
        /// 次のステージにする.
        /// </summary>
        public void OnNextStage()
        {
            // Wraps 0 to 3 and back to 0, so from 3 it becomes 0; the new value takes effect the
            // next time ReadyGame runs.
            _stage = (_stage + 1) % 4;
        }

        /// <summary>
        /// 効果音を再生する.
        /// </summary>
        private void PlaySoundEffect(int type)
        {
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundEffects[type]);
        }

        /// <summary>
        /// BGM再生開始.
        /// </summary>
        private void PlayBGM()
        {
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlayBGMID(_soundBGM);
        }

        /// <summary>
        /// BGM停止する.
        /// </summary>
        private void StopBGM()
        {
            //  BGM停める
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().
                Stop(ELSoundManager.VolumeType.BGM);
        }
    }
}
