/*
 * Runs a picture-peeling minigame. After a start message it unlocks dragging on a ButtonEvent,
 * maps each drag's vertical movement to an attachment frame of a Spine slot, and counts drags that
 * reach the top of the current range to advance a peel level. Finishing every level ends the game
 * as a win, or only stops input when _gameMode is false, and then plays a fourth PeelData sequence
 * frame by frame from Update; OnTimeUp ends it as a loss. _gameState, _peelLevel, _peelCount and
 * _rangeMax are shared by the drag handlers and must be reset together, as ReadyGame and
 * OnResetGame do.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace ALDAREX
{
    /// <summary>
    /// 絵を剥がすゲーム
    /// </summary>
    public class PeelOffMain : MonoBehaviour
    {
        /// <summary>
        /// クリック時にそのままタイトルへ戻るかどうか
        /// </summary>
        private bool _backToTitle = true;
    
        /// <summary>
        /// 剥がせる部分の表示可能範囲
        /// min～maxの範囲
        /// </summary>
        [System.Serializable]
        public class PeelRange
        {
            /// <summary>
            /// min and max are indices into the first PeelData's animations list, and a drag maps
            /// onto the frames from min to max inclusive.
            /// </summary>
            public int min;     // 表示最少値
            public int max;     // 表示最大値
            /// <summary>
            /// Number of steps a drag can move above min; for min 2 and max 5 this is 3, which
            /// OnDragDistance uses to clamp.
            /// </summary>
            public int Range => max - min;  // 表示値域
        }
        
        /// <summary>
        /// 剥がす範囲
        /// </summary>
        [System.Serializable]
        public class PeelData
        {
            /// <summary>
            /// Slot on the _anime skeleton whose attachment is swapped.
            /// </summary>
            public string slotName;
            /// <summary>
            /// Attachment names for that slot; entry 0 is the covered image set at start and on
            /// reset, and the drag position, peel level or auto-animation index picks the others.
            /// </summary>
            public List<string> animations = new List<string>();
        }

        /// <summary>
        /// 勝利条件モード
        /// クリアしたら勝利画面に遷移
        /// 時間切れなら敗北画面に遷移 
        /// falseの場合はゲーム終了は時間切れ時だけ
        /// </summary>
        [SerializeField, TooltipAttribute("ゲームモード")]
        private bool _gameMode = true;

        /// <summary>
        /// 開始待ち時間
        /// ゲーム準備が完了して待っている時間(s)
        /// </summary>
        [SerializeField, TooltipAttribute("開始メッセージ表示待ち時間")]
        private float _startDelay = 2.5f;

        /// <summary>
        /// ゲームの状態
        /// ゲーム進捗に使う
        /// </summary>
        public enum GameStateS
        {
            Unknown = 0,
            Ready,              // 開始待ち
            Play,               // プレイ中
            Clear,              // クリア
            GameOver,           // ゲームオーバー
        }

        /// <summary>
        /// Ready keeps input locked until the start message finishes, Play allows drags, and with
        /// _gameMode false GameOver makes every drag handler return early.
        /// </summary>
        private GameStateS _gameState;      // ゲームの状態

        /// <summary>
        /// ReadyGame sets this to 2 seconds and uses it as the length of the start message
        /// animation, not as a countdown.
        /// </summary>
        private float _delayCount;          // 開始時の時間カウンタ

        /// <summary>
        /// Saved with value 1 through ConfigManager when the game is won.
        /// </summary>
        [SerializeField, TooltipAttribute("勝利時にセットするフラグ名")]
        private string _clearKey = "Flag1"; // 勝利時に設定するフラグKey
        
        [SerializeField]
        private SkeletonGraphic _bookAnime;  // 絵本のスパイン

        [SerializeField]
        private ButtonEvent _clickWait;     // 画面クリック待ち ゲーム終了（無い場合はメニューに戻らない）

        [SerializeField]
        private ButtonEvent _scratch;       // ドラッグ操作

        [SerializeField, TooltipAttribute("ガイド表示(最初のみ)")]
        private List<string> _guideSlots = new List<string>();      // ガイド表示の対象スロット名
        [SerializeField, TooltipAttribute("ガイド表示時間")]
        private float _guideTime = 2f;  // ガイド表示時間
        [SerializeField]
        private GaugeBar _gauge;            // ゲージバー
        [SerializeField]
        private SkeletonAnimation _anime;   // 絵本のSpine
        [SerializeField]
        private List<PeelRange> _peelRange = new List<PeelRange>(); // レンジ
        [SerializeField]
        private List<PeelData> _peelDatas = new List<PeelData>();   // 剥きデータ
        /// <summary>
        /// Number of drags that must end at the top of a range before _peelLevel advances; also the
        /// value _peelCount is reset to.
        /// </summary>
        [SerializeField, TooltipAttribute("レベルアップに必要なドラッグ回数")]
        private int _levelUpCount = 3;                              // 演出に必要な回数
        /// <summary>
        /// Index 0 is set at start and reset, and EndGame picks 1 or 2 for win or lose.
        /// </summary>
        [SerializeField, TooltipAttribute("アニメーション名(0:Play/1:Win/2:Lose")]
        private List<string> _animeNames = new List<string>();      // アニメーション定義
        [SerializeField]
        private GameObject _timeUpObject;		// 時間切れ表示

        private float _power;               // 力

        private float _rate;

        private int _level;                 // 現在パワーレベル
        
        private float _levelDelayTime;

        /// <summary>
        /// Index 0 is animated at the start; EndGame shows index 1 or 2 directly, so both must be
        /// assigned.
        /// </summary>
        [SerializeField, TooltipAttribute("Ready/Win/Lose")]
        private RectTransform[] _messageObjects = new RectTransform[3];     // メッセージ

        [SerializeField, TooltipAttribute("タイマ表示用アニメーター")]
        private Animator[] _timerAnimator = new Animator[3];               // タイマ

        /// <summary>
        /// Applied to each timer Animator's speed when play begins.
        /// </summary>
        [SerializeField, TooltipAttribute("タイマ速度倍率(1.0=標準速度)")]
        private float _timerSpeed = 1f;               // タイマ速度倍率

        private int _peelLevel;             // 剥がし進捗レベル
        /// <summary>
        /// Counts down from _levelUpCount on each drag that ends at the top of the range.
        /// </summary>
        private int _peelCount;             // あと何回で次にいくか
        /// <summary>
        /// Set by the latest drag move and read when the drag ends, so only where a drag is
        /// released counts.
        /// </summary>
        private bool _rangeMax;             // 剥がし量が最大かどうか
        /// <summary>
        /// Limits the peel sound to once per drag; OnDragStart clears it.
        /// </summary>
        private bool _peelSound;            // 剥がし音再生済み

        [SerializeField, TooltipAttribute("効果音")]
        private int _soundPeel = 3;         // 剥がし音

        [SerializeField, TooltipAttribute("BGM")]
        private int _soundBGM = 101;        // BGM

        /// <summary>
        /// Indexed by PlaySoundEffect's type argument, so this class needs five entries for all of
        /// its calls.
        /// </summary>
        [SerializeField, TooltipAttribute("0:Start/1:Clear/2:GameOver/3:WinBookClose/4:LoseBookClose")]
        private int[] _soundEffects = new int[]
        {
            10, 11, 12, 13, 15
        };                                  // 効果音

        /// <summary>
        /// Stops HideGuides from clearing the guide slots twice, once by its timer and once by the
        /// first full drag.
        /// </summary>
        private bool _showGuide;

        /// <summary>
        /// Seconds per frame of the end sequence; StartAutoAnimation overwrites it with its speed
        /// argument.
        /// </summary>
        [SerializeField, TooltipAttribute("自動連続再生アニメーション速度")]
        private float _autoAnimationDelay = 0.2f;

        /// <summary>
        /// -1 means no sequence is playing; otherwise it indexes _peelDatas.
        /// </summary>
        private int _autoAnimationNum = -1;
        private int _autoAnimationIndex;
        /// <summary>
        /// Time accumulated toward the next frame.
        /// </summary>
        private float _autoAnimationTime;

        /// <summary>
        /// 開始
        /// </summary>
        void Start()
        {
            if(_scratch != null)
            {
                // ドラッグ開始時の処理を登録
                _scratch.DragBeginEvent(1, (n, p) =>
                {
                    OnDragStart();
                });

                // ドラッグ終了時の処理を登録
                _scratch.DragEndEvent(1, (n, p) =>
                {
                    OnDragEnd();
                });

                // ドラッグ時の処理を登録
                _scratch.DragEvent(1, (n, delta) =>
                {
                    // Only the y component of the drag value reaches OnDragDistance; the other
                    // callback parameters are ignored.
                    OnDragDistance(delta.y);
                });
            }
            if(_clickWait != null)
            {
                // The click target stays hidden until CloseBook shows it at the end.
                _clickWait.gameObject.SetActive(false);
            }
            HideMessages();
            // The drag handlers are registered and the messages hidden before ReadyGame schedules
            // the start sequence.
            ReadyGame();
        }

        /// <summary>
        /// Ready/Win/Loseメッセージを非表示にする
        /// </summary>
        private void HideMessages()
        {
            foreach (var message in _messageObjects)
            {
                if (message != null)
                {
                    message.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// ゲーム準備開始
        /// </summary>
        private void ReadyGame()
        {
            // ゲーム開始準備中
            _gameState = GameStateS.Ready;

            // 開始メッセージ表示時間（秒）
            _delayCount = 2.0f;

            // ドラッグは開始までロック
            if(_scratch != null)
            {
                _scratch.isLock = true;
            }

            // 剥がし状態を初期化
            _peelLevel = 0;
            // Peel level and count restart together, so level 0 again needs the full _levelUpCount
            // drags.
            _peelCount = _levelUpCount;
            _rangeMax = false;
            _autoAnimationNum = -1;

            // 通常の絵本アニメーションを表示
            ChangeAnimation(0);

            // 剥がす絵を伏せる
            ChangeAttachment(_peelDatas[0].slotName, _peelDatas[0].animations[0]);
            // Requires at least three PeelData entries, each with a first attachment.
            ChangeAttachment(_peelDatas[1].slotName, _peelDatas[1].animations[0]);
            ChangeAttachment(_peelDatas[2].slotName, _peelDatas[2].animations[0]);

            // タイマ表示
            foreach (var tt in _timerAnimator)
            {
                if (tt != null)
                {
                    tt.gameObject.SetActive(true);
                    tt.enabled = true;
                    tt.SetBool("Fire", false);
                }
            }

            // 時間切れ表示を隠す
            if(_timeUpObject != null)
            {
                _timeUpObject.SetActive(false);
            }

            // Without a Ready message the game starts immediately.
            if (_messageObjects.Length > 0 && _messageObjects[0] != null)
            {

                var rt = _messageObjects[0];

                // With the defaults the message appears after 2.5 s at triple size, shrinks to
                // normal over 1.5 s, holds 0.5 s, then hides and calls PlayGame, about 4.5 s after
                // ReadyGame; the true argument makes the delays ignore Time.timeScale.
                DOVirtual.DelayedCall(_startDelay, () =>
                {
                    rt.localScale = Vector3.one * 3.0f;
                    rt.gameObject.SetActive(true);

                    Sequence seq = DOTween.Sequence();
                    // 普通のSequence同様に様々なTweenやCallbackを追加していく
                    seq.Append(rt.DOScale(1.0f, _delayCount - 0.5f).SetEase(Ease.OutBack));
                    seq.AppendInterval(0.5f);
                    seq.OnComplete(() =>
                    {
                        rt.gameObject.SetActive(false);
                        PlayGame();
                    });

                    // The start sound fires 1.25 s after the message appears, 0.75 s before play
                    // begins.
                    DOVirtual.DelayedCall(_delayCount - 0.75f, () =>
                    {
                        PlaySoundEffect(0);
                    }, true);
                }, true);
            }
            else
            {
                PlayGame();
            }

            // BGM starts right away, during the Ready wait, not when play begins.
            PlayBGM();
        }

        /// <summary>
        /// Switches to Play, unlocks drags, starts the timers at _timerSpeed and briefly shows the
        /// guide attachments.
        /// </summary>
        private void PlayGame()
        {
            // ゲーム開始
            _gameState = GameStateS.Play;

            // ドラッグのロックを解除
            if (_scratch != null)
            {
                _scratch.isLock = false;
            }

            // タイマ表示
            foreach (var tt in _timerAnimator)
            {
                if (tt != null)
                {
                    tt.gameObject.SetActive(true);
                    tt.SetBool("Fire", true);
                    tt.Play("Action");
                    tt.speed = _timerSpeed;
                }
            }

            // 指示表示
            if (_guideSlots.Count > 0 && _guideTime > 0f && _anime != null)
            {
                bool hide = false;
                foreach(string name in _guideSlots)
                {
                    if(string.IsNullOrEmpty(name) == false)
                    {
                        // Each guide slot is given the attachment of the same name, so the
                        // skeleton must contain a matching attachment.
                        _anime.Skeleton.SetAttachment(name, name);
                        hide = true;
                    }
                }
                // The hide timer is only scheduled if at least one name was non-empty.
                if (hide)
                {
                    _showGuide = true;
                    DOVirtual.DelayedCall(_guideTime, () =>
                    {
                        HideGuides();
                    }, true);
                }
            }
        }

        /// <summary>
        /// Called by the timer in PlayGame and by the first drag that reaches the top of a range,
        /// whichever comes first.
        /// </summary>
        private void HideGuides()
        {
            if(_showGuide == true)
            {
                foreach (string name in _guideSlots)
                {
                    if (string.IsNullOrEmpty(name) == false)
                    {
                        _anime.Skeleton.SetAttachment(name, null);
                    }
                }
                _showGuide = false;
            }
        }

        /// <summary>
        /// ゲーム終了
        /// </summary>
        /// <param name="win">
        ///    true=クリア false=プレイオーバー
        /// </param>
        private void EndGame(bool win)
        {
            // BGMはストップさせます
            StopBGM();

            if (win)
            {
                // 効果音
                PlaySoundEffect(1);
            }
            else
            {
                // 効果音
                PlaySoundEffect(2);
            }

            // A win freezes the timers by disabling their Animators; a loss hides them and shows
            // the time-up object.
            if (win)
            {
                foreach (var tt in _timerAnimator)
                {
                    if (tt != null)
                    {
                        tt.enabled = false;
                    }
                }
            }
            else
            {
                foreach (var tt in _timerAnimator)
                {
                    if (tt != null)
                    {
                        tt.gameObject.SetActive(false);
                    }
                }

                if(_timeUpObject != null)
                {
                    _timeUpObject.SetActive(true);
                }
            }

            // ドラッグできないように
            if (_scratch != null)
            {
                // Locking the drag source stops new input; the handlers themselves only return
                // early in GameOver when _gameMode is false.
                _scratch.isLock = true;
            }

            // Win/Loseメッセージを表示
            _messageObjects[win?1:2].gameObject.SetActive(true);

            // 絵本をWin絵かLose絵に切り替え
            ChangeAnimation(win?1:2);

            // ゲームをクリアかゲームオーバーに移行
            _gameState = win?GameStateS.Clear:GameStateS.GameOver;

            // 絵本を閉じる演出
            CloseBook(win);
        }

        /// <summary>
        /// 絵本を閉じる
        /// </summary>
        /// <param name="win">
        /// true=ゲームクリア
        /// false=ゲームオーバー
        ///</param>
        private void CloseBook(bool win)
        {
            // Only a win writes the clear flag and saves.
            if (win)
            {
                ConfigManager ds = SingletonMonoBehaviour<ConfigManager>.GetInstance();
                ds?.SetSaveParam(_clearKey,1);
                ds?.Save();
            }
            
            // Without _clickWait nothing in this method leads back to Title.
            if (_clickWait != null)
            {
                if (_bookAnime != null)
                {
                    // With a book animation the first click closes the book and a later one
                    // leaves; otherwise the first click leaves.
                    _backToTitle = false;
                }
                _clickWait.gameObject.SetActive(true);
                _clickWait.ClickEvent(0);

                // The click handler is only registered after 2 seconds, so the result message
                // stays on screen first.
                DOVirtual.DelayedCall(2.0f, () =>
                {
                    _clickWait.ClickEvent(1, n =>
                    {
                        if (_backToTitle)
                        {
                            _clickWait.ClickEvent(0);
                            SceneManager.LoadScene("Title");
                            return;
                        }

                        // 絵本スパインを最終ページに遷移させる
                        if (_bookAnime != null)
                        {
                            if (win)
                            {
                                PlaySoundEffect(3);
                            }
                            else
                            {
                                // The lose sound starts 1 second after the close animation.
                                DOVirtual.DelayedCall(1.0f, () =>
                                {
                                    PlaySoundEffect(4);
                                }, true);
                            }

                            // Any later run of this handler now takes the Title branch.
                            _backToTitle = true;

                            // Played once without looping, so its Complete event fires and
                            // AnimationState_Complete loads Title.
                            _bookAnime.AnimationState.SetAnimation(0, win ? "Mbook_GameWin" : "Mbook_GameOver", false);
                            _clickWait.ClickEvent(0);

                            // A click after 4 seconds can leave before the animation finishes.
                            DOVirtual.DelayedCall(4.0f, () =>
                            {
                                _clickWait.ClickEvent(1, n2 =>
                                {
                                    _clickWait.ClickEvent(0);
                                    SceneManager.LoadScene("Title");
                                });
                            }, true);
                            // Whichever comes first, the click or the end of the animation, loads
                            // Title.
                            _bookAnime.AnimationState.Complete += AnimationState_Complete;
                        }
                    });
                }, true);
            }
        }

        /// <summary>
        /// Runs when a track entry of _bookAnime completes, which here is the book-closing
        /// animation.
        /// </summary>
        private void AnimationState_Complete(Spine.TrackEntry trackEntry)
        {
            _clickWait.ClickEvent(0);
            SceneManager.LoadScene("Title");
        }

        private void Update()
        {
            // Only the end-of-game frame sequence needs per-frame work.
            UpdateAutoAnimation();
        }

        /// <summary>
        /// アニメーションを変更
        /// </summary>
        /// <param name="num">アニメーション番号</param>
        private void ChangeAnimation(int num)
        {
            // Out-of-range numbers and empty names are ignored; the animation loops on track 0.
            if (_anime != null && _animeNames.Count > 0 && num < _animeNames.Count)
            {
                if(!string.IsNullOrEmpty(_animeNames[num]))
                {
                    _anime.state.SetAnimation(0, _animeNames[num], true);
                }
            }
        }

        /// <summary>
        /// 絵本内の剥がれる絵を切り替える
        /// </summary>
        /// <param name="group">スロット名</param>
        /// <param name="attachName">Attachment名</param>
        private void ChangeAttachment(string group, string attachName)
        {
            if (_anime != null)
            {
                // A null attachName clears the slot, which ShowAutoAnimationFrame uses for empty
                // entries.
                _anime.skeleton.SetAttachment(group, attachName);
            }
        }

        /// <summary>
        /// 時間切れ
        /// </summary>
        public void OnTimeUp()
        {
            // Ends the game as a loss whatever _gameMode is.
            EndGame(false);
        }

        /// <summary>
        /// ゲージ変更
        /// </summary>
        public void OnChangeSpeed(float sp)
        {
        }

        /// <summary>
        /// ゲージ移動
        /// </summary>
        public void OnDragMove(int num)
        {
        }

        /// <summary>
        /// 絵本「ドラッグ操作」
        /// </summary>
        /// <param name="dist"></param>
        private void OnDragDistance(float dist)
        {
            // With _gameMode false the game finishes by setting GameOver, and that stops further
            // peeling.
            if( _gameMode == false && _gameState == GameStateS.GameOver)
            {
                return;
            }

            // Dragging down peels, one frame per 20 units. With min 2 and max 5, a dist of -70
            // gives 3, stays within Range 3, becomes frame 5 and marks the range as maxed; a dist
            // of +40 gives 0 and frame 2.
            int n = (int)(-dist / 20f);
            if (n < 0) n = 0;
            if (n > _peelRange[_peelLevel].Range) n = _peelRange[_peelLevel].Range;
            n += _peelRange[_peelLevel].min;

            _rangeMax = (n == _peelRange[_peelLevel].max); // MAX範囲指定
            // Keeps the index inside the first slot's list even if a range's max is past its end;
            // _rangeMax is decided before this clamp.
            if (n >= _peelDatas[0].animations.Count) n = _peelDatas[0].animations.Count - 1;

            ChangeAttachment(_peelDatas[0].slotName, _peelDatas[0].animations[n]);

            // One peel sound per drag.
            if (_peelSound == false)
            {
                _peelSound = true;
                ELSoundManager.GetInstance().PlaySoundEffectID(_soundPeel);
            }
        }

        /// <summary>
        /// 絵本「ドラッグ開始」
        /// </summary>
        private void OnDragStart()
        {
            if (_gameMode == false && _gameState == GameStateS.GameOver)
            {
                return;
            }

            _rangeMax = false;
            _peelSound = false;

            // Each drag starts from the bottom frame of the current level's range.
            var n = _peelRange[_peelLevel].min;

            ChangeAttachment(_peelDatas[0].slotName, _peelDatas[0].animations[n]);
        }

        /// <summary>
        /// 絵本「ドラッグ終了」
        /// </summary>
        private void OnDragEnd()
        {
            if (_gameMode == false && _gameState == GameStateS.GameOver)
            {
                return;
            }

            // Only a drag released at the range's max counts toward progress.
            if (_rangeMax)
            {
                HideGuides();

                _peelCount--;
                if (_peelCount <= 0)
                {
                    _peelCount = _levelUpCount;
                    _peelLevel++;
                    // Past the last range, index 3 of _peelDatas plays as the end sequence, so a
                    // fourth entry is required.
                    if (_peelLevel >= _peelRange.Count)
                    {
                        if (_gameMode == true)
                        {
                            EndGame(true);
                        }
                        else
                        {
                            _gameState = GameStateS.GameOver;
                        }

                        // 自動アニメーション
                        StartAutoAnimation(3, _autoAnimationDelay);
                        return;
                    }
                }
            }

            // Resets the first slot to the starting frame of the current or newly reached level.
            var n = _peelRange[_peelLevel].min;

            ChangeAttachment(_peelDatas[0].slotName, _peelDatas[0].animations[n]);

            // Levels 0 and 1 keep both extra slots at frame 0, levels 2 and 3 switch the second
            // slot to frame 1, and level 4 and above also switch the third slot.
            int k = 0;
            int l = 0;
            if (_peelLevel >= 2)
            {
                if (_peelLevel < 4)
                {
                    k = 1;
                }
                else
                {
                    k = 1;
                    l = 1;
                }
            }

            ChangeAttachment(_peelDatas[1].slotName, _peelDatas[1].animations[k]);
            ChangeAttachment(_peelDatas[2].slotName, _peelDatas[2].animations[l]);

        }

        /// <summary>
        /// 効果音を再生
        /// </summary>
        /// <param name="type">効果音のタイプ</param>
        private void PlaySoundEffect(int type)
        {
            // type indexes _soundEffects: 0 start, 1 clear, 2 game over, 3 and 4 book close.
            ELSoundManager.GetInstance().PlaySoundEffectID(_soundEffects[type]);
        }

        /// <summary>
        /// ゲームのBGMを再生する
        /// </summary>
        private void PlayBGM()
        {
            ELSoundManager.GetInstance().PlayBGMID(_soundBGM);
        }

        /// <summary>
        /// BGM停止
        /// BGMをストップさせます
        /// </summary>
        private void StopBGM()
        {
            SingletonMonoBehaviour<ELSoundManager>.GetInstance().Stop(ELSoundManager.VolumeType.BGM);
        }
        /// <summary>
        /// ゲームを終了してタイトルへ戻る
        /// </summary>
        public void OnGameExit()
        {
            SceneManager.LoadScene("Title");
        }

        /// <summary>
        /// ゲームをリセットする
        /// </summary>
        public void OnResetGame()
        {
            // Same state reset as ReadyGame, but it goes straight to Play without the start
            // message, timer or BGM changes.
            _peelLevel = 0;
            _peelCount = _levelUpCount;
            _rangeMax = false;
            _autoAnimationNum = -1;

            ChangeAnimation(0);

            ChangeAttachment(_peelDatas[0].slotName, _peelDatas[0].animations[0]);
            ChangeAttachment(_peelDatas[1].slotName, _peelDatas[1].animations[0]);
            ChangeAttachment(_peelDatas[2].slotName, _peelDatas[2].animations[0]);

            _gameState = GameStateS.Play;
        }

        #region 自動アニメーション表示

        /// <summary>
        /// Plays one PeelData's attachments in order; the first frame is shown immediately.
        /// </summary>
        private void StartAutoAnimation(int num,float speed)
        {
            _autoAnimationNum = num;
            _autoAnimationIndex = 0;
            _autoAnimationDelay = speed;
            _autoAnimationTime = 0;
            ShowAutoAnimationFrame();
        }

        private void UpdateAutoAnimation()
        {
            if (_autoAnimationNum >= 0)
            {
                _autoAnimationTime += Time.deltaTime;
                if (_autoAnimationTime >= _autoAnimationDelay)
                {
                    // Subtracting keeps the leftover time, so frames stay on the delay grid even
                    // when one frame's deltaTime overshoots.
                    _autoAnimationTime -= _autoAnimationDelay;
                    _autoAnimationIndex++;
                    ShowAutoAnimationFrame();
                }
            }
        }

        private void ShowAutoAnimationFrame()
        {
            // With 5 attachments at 0.2 s, frames 0 to 4 show at 0, 0.2, 0.4, 0.6 and 0.8 s; at
            // 1.0 s index 5 stops the sequence and leaves the last image in place.
            if (_autoAnimationIndex < _peelDatas[_autoAnimationNum].animations.Count)
            {
                string attachName = _peelDatas[_autoAnimationNum].animations[_autoAnimationIndex];
                if (!string.IsNullOrEmpty(attachName))
                {
                    ChangeAttachment(_peelDatas[_autoAnimationNum].slotName, attachName);
                }
                else
                {
                    // Empty names clear the slot.
                    ChangeAttachment(_peelDatas[_autoAnimationNum].slotName, null);
                }
            }
            else
            {
                _autoAnimationNum = -1;
                _autoAnimationIndex = 0;
            }
        }

        #endregion
    }
}
