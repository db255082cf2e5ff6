/*
 * Drives one bonus scene built on a Spine SkeletonAnimation. `Show` sets slot materials, wires
 * buttons to `OmakeMain` and queues the opening animations, and `OnEvent` plays the reaction
 * chosen for an event id in the current `_state`. Animation lists mix Spine animation names with
 * commands starting with '$' (button cursors, object visibility, fades) that `RunAction` performs.
 * In `OnEvent`, leading commands run at once, and later ones run from Spine's Complete callback:
 * each finished animation runs the commands that sit before the next name. `_checkDelay`, counted
 * down in `Update`, makes that callback ignore Complete events for two frames after each step.
 */
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.UI;

namespace ALDAREX
{
    /// <summary>オマケ制御用クラス</summary>
    public class OmakeController : MonoBehaviour
    {
        /// <summary>アクション定義</summary>
        [System.Serializable]
        public class OmakeAction
        {
            /// <summary>
            /// Event number matched in `OnEvent`.
            /// </summary>
            public int id;
            /// <summary>
            /// -1 makes the action a fallback for any state when no state-specific match exists.
            /// </summary>
            public int state = -1;
            /// <summary>
            /// -1 keeps the current state.
            /// </summary>
            public int nextState = -1;
            /// <summary>
            /// Animation names and '$' commands; a first entry of the form "*n" instead forwards n
            /// to `OmakeMain.OnButton`.
            /// </summary>
            public List<string> _animes = new List<string>();
        }

        /// <summary>カスタムマテリアルテーブル</summary>
        [System.Serializable]
        public class CustomMaterialData
        {
            /// <summary>
            /// Applied to the slot named by `slotName`; the slot named by `maskName` becomes a
            /// separator slot.
            /// </summary>
            public Material material;
            public string maskName = "";
            public string slotName = "";
        }
        /// <summary>カスタムマテリアル定義</summary>
        [SerializeField, Tooltip("カスタムマテリアル定義")]
        private List<CustomMaterialData> _customMaterials = new List<CustomMaterialData>();

        /// <summary>開始アニメーションリスト</summary>
        [SerializeField, Tooltip("開始アニメーション名のリスト")]
        private List<string> _animNames = new List<string>();

        /// <summary>ボタンイベント定義</summary>
        [SerializeField, Tooltip("ボタンイベント")]
        private List<ButtonEvent> _buttons =new List<ButtonEvent>();

        /// <summary>ディスプレイオブジェクト</summary>
        [SerializeField,Tooltip("表示切り替え用オブジェクトリスト")]
        private List<GameObject> _objects = new List<GameObject>();

        /// <summary>アニメーション定義</summary>
        [SerializeField, Tooltip("アニメーション定義")]
        private List<OmakeAction> _animations = new List<OmakeAction>();

        /// <summary>親クラス</summary>
        [SerializeField]
        private OmakeMain _main;

        /// <summary>開始アニメーション</summary>
        [SerializeField, Tooltip("開始時のアニメーション番号")]
        private int _startAnim;

        /// <summary>SkeletonAnimation</summary>
        private SkeletonAnimation _anim;

        /// <summary>現在の実行中State</summary>
        private int _state = 0;

        /// <summary>次に再生するアニメーション定義</summary>
        private int _actionIndex=-1;
        
        /// <summary>遅延処理カウンタ</summary>
        private int _checkDelay = -1;

        /// <summary>次に再生するアニメーション定義</summary>
        private List<string> _actionTemp;

        //開始時の処理
        private void Start()
        {
        }

        //更新
        private void Update()
        {
            // Stops at 0, where the Complete callback becomes active; the initial -1 keeps the
            // callback idle until `OnEvent` first sets 2.
            if (_checkDelay > 0)
            {
                _checkDelay--;
            }
        }

        /// <summary>
        /// 表示開始
        /// </summary>
        public void Show()
        {
            // Must run after the object is active, since `GetComponentInChildren` skips inactive
            // children by default; `OmakeMain` activates the object first.
            _state = 0;
            _anim = GetComponentInChildren<SkeletonAnimation>();
            _anim.state.Complete += (TrackEntry trackEntry) =>
            {
                // Ignores Complete events fired while the countdown is running, such as the one
                // from a track just replaced.
                if (_checkDelay == 0)
                {
                    if (_actionTemp != null && _actionIndex < _actionTemp.Count)
                    {
                        _checkDelay = 2;
                        while (_actionIndex < _actionTemp.Count)
                        {
                            // Runs commands until the next animation name; that name was already
                            // queued, so it is only stepped past. E.g. for
                            // ["idle","$HIDE0","walk"], finishing idle runs $HIDE0 and stops past
                            // walk.
                            if (_actionTemp[_actionIndex][0] != '$')
                            {
                                _actionIndex++;
                                break;
                            }
                            else
                            {
                                RunAction(_actionTemp[_actionIndex]);
                                _actionIndex++;
                            }
                        }
                    }
                }
            };
            //カスタムマテリアルの定義
            foreach (var item in _customMaterials)
            {
                var slot = _anim.Skeleton.FindSlot(item.slotName);
                if (slot != null)
                {
                    // Clipping is switched on whenever a custom slot material is set.
                    _anim.CustomSlotMaterials[slot] = item.material;
                    _anim.useClipping = true;
                }
                var mask = _anim.Skeleton.FindSlot(item.maskName);
                if (mask != null)
                {
                    // The mask lookup is separate, so one entry may set a material, a separator,
                    // both or neither.
                    _anim.separatorSlots.Add(mask);
                    _anim.disableRenderingOnOverride = false;
                    _anim.GenerateMeshOverride += (instruction) => { };
                }
            }


            //ボタンの配置
            foreach (var t in _buttons)
            {
                // Null entries are skipped; the first callback forwards its number unchanged and
                // the second adds one, so a value of 4 reaches `OnButton` as 4 or 5.
                t?.UpDownEvent(t.eventId, (n1) => { _main.OnButton(n1); }, (n2) => { _main.OnButton(n2+1); });
            }

            //動作アニメーションを配置
            if (_animNames.Any() && _startAnim < _animNames.Count)
            {
                
                // The last real animation in the list is set to loop, so the scene idles on it.
                var lastIndex = LastAnimeIndex(_animNames, _startAnim);
                //最後の無音のアニメーションが来たらループ設定をする

                var first = true;
                // The first name replaces track 0 and later names queue with no delay; unlike in
                // `OnEvent`, commands here all run immediately during `Show`.
                for (var i = _startAnim; i < _animNames.Count; i++) {
                    if (!string.IsNullOrEmpty(_animNames[i])) {
                        if (_animNames[i][0] != '$') {
                            var loop = (i == lastIndex);
                            if (first) {
                                _anim.state.SetAnimation(0, _animNames[i], loop);
                                first = false;
                            } else {
                                _anim.state.AddAnimation(0, _animNames[i], loop, 0f);
                            }
                        } else {
                            RunAction(_animNames[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// アニメーションが無名のものが来るまでのトップラストIndexを探す
        /// </summary>
        /// <param name="animations"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        private int LastAnimeIndex(List<string> animations, int top)
        {
            // Returns -1 when the list from `top` on holds no animation name, in which case no
            // entry loops.
            var lastIndex = -1;
            for (var i = top; i < animations.Count; i++)
            {
                if (!string.IsNullOrEmpty(animations[i]) && animations[i][0] != '$')
                {
                    lastIndex = i;
                }
            }

            return lastIndex;
        }

        /// <summary>
        /// 行動クラスに沿って行動する
        /// </summary>
        /// <param name="key"></param>
        private void RunAction(string key)
        {
            // E.g. "$ON2" enables the cursor on button 2 and "$OFF2" disables it; out-of-range
            // indices are ignored, and `int.Parse` throws on text that is not a number.
            if (key.StartsWith("$ON"))
            {
                var i = int.Parse(key.Substring(3));
                if (i < 0 || i >= _buttons.Count) return;
                var c = _buttons[i].GetComponent<ChangeCursor>();
                if (c != null) {
                    c.enable = true;
                }   
            }
            else if (key.StartsWith("$OFF"))
            {
                var i = int.Parse(key.Substring(4));
                if (i < 0 || i >= _buttons.Count) return;
                var c = _buttons[i].GetComponent<ChangeCursor>();
                if (c != null) {
                    c.enable = false;
                }
            }
            else if (key.StartsWith("$SHOW"))
            {
                // Index into `_objects`, e.g. "$SHOW1" activates the second object; out-of-range
                // indices are ignored.
                var n = int.Parse(key.Substring(5));
                if (n < 0 || n >= _objects.Count) return;
                _objects[n].SetActive(true);
            }
            else if (key.StartsWith("$HIDE"))
            {
                var n = int.Parse(key.Substring(5));
                if (n < 0 || n >= _objects.Count) return;
                _objects[n].SetActive(false);
            }
            else if (key.StartsWith("$FADE"))
            {
                // E.g. "$FADE2" freezes the animation, fades out over 1 s, then resumes and fades
                // in over 1 s.
                var t = float.Parse(key.Substring(5));
                _anim.state.TimeScale = 0;
                _main.FadeOut(t/2,()=>
                {
                    _anim.state.TimeScale = 1;
                    _main.FadeIn(t / 2, null);
                });
            }
        }

        /// <summary>イベントID発生時に発生</summary>
        public void OnEvent(int num)
        {
            // A match for the current state wins; otherwise an action with state -1 is used.
            var act = _animations.Find(a => a.state == _state && a.id == num);
            if (act == null) {
                act = _animations.Find(a => a.state == -1 && a.id == num);
            }
            //アニメーションを再生
            if (act != null) {
                if (act.nextState >= 0) {
                    _state = act.nextState;
                }
                if (act._animes.Any() && act._animes[0].StartsWith("*")) {
                    _main.OnButton(int.Parse(act._animes[0].Substring(1)));
                }else {
                    //命令実行
                    _actionTemp = null;
                    var i0 = 0;
                    // Leading commands run immediately, before any animation starts.
                    while (i0 < act._animes.Count && act._animes[i0][0] == '$') {
                        RunAction(act._animes[i0]);
                        i0++;
                    }
                    var lastIndex = LastAnimeIndex(act._animes,i0);

                    // Skips the first animation, which is started here, so the callback begins at
                    // the entry after it. E.g. ["$SHOW0","idle","$HIDE0","walk"]: $SHOW0 runs now,
                    // idle plays, walk loops, and $HIDE0 runs when idle finishes.
                    _actionIndex = i0 + 1;
                    // Suppresses the Complete event from the animation being replaced below.
                    _checkDelay = 2;
                    _actionTemp = act._animes;
                    for (var i = i0; i < act._animes.Count; i++) {
                        if (act._animes[i][0] != '$') { 
                            var loop = (i == lastIndex);
                            if (i == i0) {
                                _anim.state.SetAnimation(0, act._animes[i], loop);
                            } else {
                                _anim.state.AddAnimation(0, act._animes[i], loop, 0f);
                            }
                        }
                    }
                }
            }
        }
    }

}
