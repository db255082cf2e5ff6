/*
 * Drives the title screen. On Start it prepares the save flags. It then either shows the menu at
 * once, when the in-memory ShowUI parameter is set as it is before leaving for another scene, or
 * plays the title BGM with the menu hidden. Clicks from the serialized ButtonEvent list and from
 * the instantiated Baum2 UI all go to OnButtonClick, which switches the Spine slot attachment,
 * toggles the menu or loads a scene. CheckOmakeFlags turns clear flags into bonus unlocks, and
 * SetUIOption and ShowClearFlags then show those flags as lock and clear markers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Baum2;
using static Baum2.Cache;
using DG.Tweening;
using Spine.Unity;
using System.Linq;

namespace ALDAREX
{
    public class TitleMain : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Baumで出力したUI")]
        private GameObject _uiPrefab;

        [SerializeField]
        [Tooltip("UIを配置するGameObject")]
        private GameObject _uiParent;

        [SerializeField]
        [Tooltip("Raycastを無視するUIオブジェクト")]
        private List<string> _ignoreImageNames = new List<string>();

        [SerializeField]
        private SkeletonAnimation _skelton;

        /// <summary>
        /// Index 0 is the BGM for the title with the menu hidden, and index 1 is the BGM for the
        /// menu; a value of 0 or less skips playback. Both indexes are read without a length check,
        /// so the array needs at least two entries.
        /// </summary>
        [SerializeField]
        [Tooltip("BGM番号")]
        private int[] _bgmID = new int[] { 102, 103 };

        /// <summary>
        /// Index 0 plays on click and 1 on return, where 0 means no sound. Index 2 plays shortly
        /// after the title animation starts, and 3 on pointer enter. Indexes 2 and 3 are
        /// length-checked, while 0 and 1 are not.
        /// </summary>
        [SerializeField]
        [Tooltip("SE番号(Click/Return/Start/Over)")]
        private int[] _soundID = new int[4];

        /// <summary>
        /// Indexed by button ID; an empty entry leaves the slot attachment unchanged.
        /// </summary>
        [SerializeField]
        [Tooltip("ボタンごとに切り替えるスロット")]
        private string[] _slotButtons = new string[3];

        [SerializeField]
        [Tooltip("操作表示等")]
        private SkeletonGraphic _infoAnimation;

        [SerializeField]
        [Tooltip("ボタンイベント")]
        private List<ButtonEvent> _buttons = new List<ButtonEvent>();

        /// <summary>
        /// Indexed by button ID. IDs 0 and 99 are handled before this list is consulted, so a click
        /// never loads entry 0.
        /// </summary>
        [SerializeField]
        [Tooltip("次のシーン名")]
        private List<string> _nextScenes = new List<string>();

        /// <summary>
        /// Indexed like _nextScenes. A non-empty entry makes the scene change wait until this
        /// animation completes.
        /// </summary>
        [SerializeField]
        [Tooltip("操作情報表示アニメーション名")]
        private List<string> _controlInfo = new List<string>();

        [SerializeField]
        private string _animationName;

        /// <summary>
        /// Entry i belongs to button ID _omakeTop + i; for example, ID 83 maps to entry 2 with the
        /// default top of 81.
        /// </summary>
        [SerializeField]
        [Tooltip("オマケ表示シーン名")]
        private List<string> _omakeScenes = new List<string>();

        /// <summary>
        /// Also the number of the first OpenOmake save key: entry i of _omakeFlags unlocks
        /// OpenOmake{_omakeTop + i}.
        /// </summary>
        [SerializeField]
        [Tooltip("オマケ表示先頭イベント番号")]
        private int _omakeTop = 81;

        /// <summary>
        /// Each entry is a comma-separated list of save keys, such as "Flag1,Flag2", that must all
        /// be set before the matching bonus entry unlocks.
        /// </summary>
        [SerializeField]
        [Tooltip("オマケモード表示フラグ")]
        private List<string> _omakeFlags = new List<string>();

        /// <summary>
        /// Entry i shows the state of save key Flag{i+1}, so the list must hold no more than nine
        /// entries.
        /// </summary>
        [SerializeField]
        [Tooltip("クリア済み表示GameObject")]
        private List<GameObject> _clearImages = new List<GameObject>();

        /// <summary>
        /// Entry i is the lock marker for bonus ID _omakeTop + i.
        /// </summary>
        [SerializeField]
        [Tooltip("ロック表示GameObject")]
        private List<GameObject> _lockImages = new List<GameObject>();

        [SerializeField]
        private string _slotName;

        /// <summary>
        /// Created on the first ShowUI(true) and reused on later calls.
        /// </summary>
        private UIRoot _ui;

        /// <summary>
        /// Holds the clicked ID while the control-info animation plays, so that
        /// OnAnimationState_Complete can load the matching scene.
        /// </summary>
        private int _nextButtonId;

        private void Start()
        {
            // The control-info graphic starts transparent and inactive until a scene button shows
            // it.
            if (_infoAnimation != null)
            {
                _infoAnimation.color = Color.clear;
                _infoAnimation.gameObject.SetActive(false);
            }

            SetupSaveData();

            // ShowUI exists only in ConfigManager's in-memory parameters and is set before leaving
            // for another scene. Coming back therefore opens straight into the menu, while a fresh
            // start shows the bare title.
            if (SingletonMonoBehaviour<ConfigManager>.GetInstance().GetParam("ShowUI",0) >0) {
                ShowUI(true);
            } else {
                ShowClearFlags(false);
                if(_bgmID[0]>0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlayBGMID(_bgmID[0]);
            }

            // Each list entry reports its position as its button ID, so the first ButtonEvent
            // opens the menu (ID 0).
            int n = 0;
            foreach(var b in _buttons) {
                b.ClickEvent(n, (id) => {
                    OnButtonClick(id);
                });
                n++;
            }

            // The empty animation is queued after the one-shot title animation, so the track is
            // emptied once that animation ends.
            if (_skelton && !string.IsNullOrEmpty(_animationName))
            {
                _skelton.state.Start += State_Start;
                _skelton.state.SetAnimation(0, _animationName, false);
                _skelton.state.AddEmptyAnimation(0, 0, 0);
            }
        }

        /// <summary>
        /// Unsubscribes on its first call, so only the first track start schedules sound effect
        /// index 2, played 0.1 s later.
        /// </summary>
        private void State_Start(Spine.TrackEntry trackEntry)
        {
            _skelton.state.Start -= State_Start;
            DOVirtual.DelayedCall(0.1f, () => {
                if (_soundID.Length >= 3 && _soundID[2] > 0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundID[2]);
            });
        }

        void Update()
        {

        }

        /// <summary>
        /// On the first run it writes every clear flag and bonus unlock key as 0, sets Initialized
        /// to 1 and saves once. On later runs it re-evaluates the bonus unlocks instead.
        /// </summary>
        private void SetupSaveData() {
            var config = SingletonMonoBehaviour<ConfigManager>.GetInstance();
            if(config.GetSaveParam("Initialized",0) == 0) {
                string[] flags = {"Flag1","Flag2","Flag3","Flag4","Flag5","Flag6","Flag7","Flag8","Flag9",
                        "OpenOmake81","OpenOmake82","OpenOmake83","OpenOmake84","OpenOmake85","OpenOmake86","OpenOmake87","OpenOmake88"};
                foreach(var f in flags) {
                    config.SetSaveParam(f,0);
                }
                config.SetSaveParam("Initialized",1);
                config.Save();
            } else {
                CheckOmakeFlags();
            }

            config.EnumrateSaveParams( (key,data) => {
            });
        }

        /// <summary>
        /// True when save key OpenOmake{num} is non-zero, for example OpenOmake82 for num 82.
        /// </summary>
        private bool IsEnableOmake(int num) {
            return
                SingletonMonoBehaviour<ConfigManager>.GetInstance().GetSaveParam($"OpenOmake{num}",0) != 0;
        }

        /// <summary>
        /// Walks _omakeFlags in step with the IDs counting up from _omakeTop. It saves only when at
        /// least one key was newly set, so repeated calls write nothing once every unlock is
        /// recorded.
        /// </summary>
        private void CheckOmakeFlags() {
            var config = SingletonMonoBehaviour<ConfigManager>.GetInstance();
            bool update = false;
            int num = _omakeTop;
            foreach(var f in _omakeFlags) {
                var flags = f.Split(',');
                int g = 1;
                foreach(var fl in flags) {
                    // Bitwise AND starting from 1: g stays 1 only while every listed value has its
                    // lowest bit set. With Flag1 = 1 and Flag2 = 0, g becomes 0 and the entry
                    // stays locked.
                    g &= config.GetSaveParam(fl,0);
                }
                // Entries that are already open are skipped, so this method never clears an
                // unlock.
                if(g > 0 && config.GetSaveParam($"OpenOmake{num}",0) == 0) {
                    config.SetSaveParam($"OpenOmake{num}",1);
                    update = true;
                }
                num++;
            }
            if (update)
                config.Save();
        }

        /// <summary>
        /// When showing, each clear marker is tied by position to Flag1..Flag9. When hiding, both
        /// the clear markers and the lock markers are turned off.
        /// </summary>
        private void ShowClearFlags(bool show) {
            if(show) {
                var config = SingletonMonoBehaviour<ConfigManager>.GetInstance();

                string[] flags = {"Flag1","Flag2","Flag3","Flag4","Flag5","Flag6","Flag7","Flag8","Flag9"};
                for(int i = 0;i<_clearImages.Count;i++) {
                    _clearImages[i]?.SetActive(config.GetSaveParam(flags[i],0)>0);
                }

            } else {
                foreach(var im in _clearImages) {
                    im?.SetActive(false);
                }
                foreach(var im in _lockImages) {
                    im?.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Showing refreshes the unlocks first, switches to the menu BGM and builds the Baum2 UI
        /// once, then re-applies hover sounds and per-element options on every call. Hiding
        /// restores the title BGM and deactivates the UI parent. Both paths end with
        /// ShowClearFlags.
        /// </summary>
        private void ShowUI(bool show) {
            if (show) {
                CheckOmakeFlags();
                // Every lock marker is turned on here, and SetUIOption later hides the ones whose
                // bonus is open, so this step must run before the loops below.
                foreach(var im in _lockImages) {
                    im?.SetActive(true);
                }
                if(_bgmID[1]>0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlayBGMID(_bgmID[1]);
                
                if (_uiParent != null)
                {
                    _uiParent.SetActive(true);
                }

                if (_ui == null && _uiPrefab != null)
                {
                    _ui = BaumUI.Instantiate(_uiParent, _uiPrefab);

                    foreach (var ui in _ui.Raw.List)
                    {
                        if (ui.Name.Contains("Button"))
                        {
                            Button btn = ui.GameObject.GetComponent<Button>();
                            if (btn != null)
                            {
                                // The element name must start with a two-digit ID; for example,
                                // "81Button" gives 81. The click is routed to the same
                                // OnButtonClick as the serialized buttons, and int.Parse throws on
                                // a name without those digits.
                                int id = int.Parse(ui.Name.Substring(0, 2));
                                btn.onClick.AddListener(() => {
                                    OnButtonClick(id);
                                });

                                var e = ui.GameObject.AddComponent<ButtonEvent>();
                                if (e != null)
                                {
                                    // The added ButtonEvent plays sound effect index 3 when the
                                    // pointer enters the button.
                                    e.EnterEvent(1, (_id) => {
                                        if (_soundID.Length >= 4 && _soundID[3] > 0)
                                            SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundID[3]);
                                        });
                                }
                            }
                        }
                        SetUIOption(ui);
                    }
                }
                else if (_ui != null)
                {
                    // Later calls reuse the built UI. Click listeners are added only on the first
                    // build, while hover sounds and options are applied again each time.
                    foreach (var ui in _ui.Raw.List)
                    {
                        if (ui.Name.Contains("Button"))
                        {
                            var e = ui.GameObject.GetComponent<ButtonEvent>();
                            if (e != null)
                            {
                                e.EnterEvent(1, (_id) =>
                                {
                                    if (_soundID.Length >= 4 && _soundID[3] > 0)
                                        SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundEffectID(_soundID[3]);
                                });
                            }
                        }

                        SetUIOption(ui);
                    }
                }
            }
            else
            {
                if (_bgmID[0] > 0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlayBGMID(_bgmID[0]);

                if (_uiParent != null)
                {
                    _uiParent.SetActive(false);
                }
            }

            ShowClearFlags(show);
        }

        /// <summary>
        /// Elements named in _ignoreImageNames stop blocking raycasts. A name like "82_disable" is
        /// parsed to bonus 82, and the element and lock marker 82 - _omakeTop stay visible only
        /// while that bonus is still closed.
        /// </summary>
        private void SetUIOption(CachedGameObject c)
        {
            if (_ignoreImageNames.Any((n) => n == c.Name))
            {
                var img = c.GameObject.GetComponent<Image>();
                if (img != null)
                {
                    img.raycastTarget = false;
                }
            }
            if (c.Name.Contains("_disable"))
            {
                var names = c.Name.Split('_');
                if (names.Length > 1)
                {
                    int num = int.Parse(names[0]);
                    var f = IsEnableOmake(num);
                    c.GameObject.SetActive(!f);
                    // With the default top of 81, bonus 82 gives index 1; IDs outside the lock
                    // list are ignored.
                    int index = num - _omakeTop;
                    if (index >= 0 && index < _lockImages.Count)
                    {
                        _lockImages[index]?.SetActive(!f);
                    }
                }
            }
        }

        /// <summary>
        /// Every click first swaps the slot attachment if one is configured for the ID. Then ID 0
        /// opens the menu and 99 closes it. IDs with a scene in _nextScenes load that scene, after
        /// the control-info animation if one is set. IDs from _omakeTop on load a bonus scene. The
        /// checks run in that order, so an ID matched by _nextScenes never reaches the bonus
        /// branch.
        /// </summary>
        public void OnButtonClick(int buttonId)
        {
            if(_skelton && buttonId < _slotButtons.Length && !string.IsNullOrEmpty(_slotButtons[buttonId]) && !string.IsNullOrEmpty(_slotName)) {
                var slot = _skelton.skeleton.FindSlot(_slotName);
                if( slot != null) {
                    _skelton.skeleton.SetAttachment(_slotName,_slotButtons[buttonId]);
                }
            }
            if(buttonId == 0) {
                if(_soundID[0] != 0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundID(_soundID[0]);
                // Stops the current BGM before ShowUI starts the BGM for the new state.
                SingletonMonoBehaviour<ELSoundManager>.GetInstance().Stop(ELSoundManager.VolumeType.BGM);

                ShowUI(true);
            }
            else if (buttonId == 99) {
                if(_soundID[1] != 0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundID(_soundID[1]);
                SingletonMonoBehaviour<ELSoundManager>.GetInstance().Stop(ELSoundManager.VolumeType.BGM);

                ShowUI(false);
            }
            else if (buttonId < _nextScenes.Count && !string.IsNullOrEmpty(_nextScenes[buttonId]))
            {
                if (_soundID[0] != 0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundID(_soundID[0]);
                // _controlInfo is indexed without a check here, so it must be at least as long as
                // _nextScenes whenever _infoAnimation is set.
                if (_infoAnimation != null && !string.IsNullOrEmpty(_controlInfo[buttonId]))
                {
                    _nextButtonId = buttonId;
                    _infoAnimation.gameObject.SetActive(true);
                    // Removing the handler before adding it keeps a single handler when the button
                    // is clicked again before the animation completes.
                    _infoAnimation.AnimationState.Complete -= OnAnimationState_Complete;
                    _infoAnimation.AnimationState.Complete += OnAnimationState_Complete;
                    _infoAnimation.AnimationState.SetAnimation(0, _controlInfo[buttonId], false);
                    _infoAnimation.AnimationState.AddEmptyAnimation(0, 0, 0);
                    _infoAnimation.color = Color.clear;
                    DOVirtual.DelayedCall(0.1f, () => {
                        _infoAnimation.color = Color.white;
                    });
                }
                else
                {
                    GotoNextScene(buttonId);
                }
            }
            else if(buttonId >= _omakeTop && buttonId < _omakeTop + _omakeScenes.Count)
            {
                if (_soundID[0] != 0)
                    SingletonMonoBehaviour<ELSoundManager>.GetInstance().PlaySoundID(_soundID[0]);
                
                int index = buttonId - _omakeTop;
                if (!string.IsNullOrEmpty(_omakeScenes[index]))
                {
                    // OmakeMode carries the list index to the bonus scene, for example 2 for ID
                    // 83. Setting ShowUI to 1 makes the title open on the menu when it is loaded
                    // again.
                    SingletonMonoBehaviour<ConfigManager>.GetInstance().SetParam("OmakeMode", index);
                    SingletonMonoBehaviour<ConfigManager>.GetInstance().SetParam("ShowUI", 1);
                    UnityEngine.SceneManagement.SceneManager.LoadScene(_omakeScenes[index]);
                }
            }
        }

        /// <summary>
        /// ShowUI = 1 survives the scene load in ConfigManager, so returning to the title opens the
        /// menu directly.
        /// </summary>
        private void GotoNextScene(int buttonId)
        {
            SingletonMonoBehaviour<ConfigManager>.GetInstance().SetParam("ShowUI", 1);
            UnityEngine.SceneManagement.SceneManager.LoadScene(_nextScenes[buttonId]);
        }

        /// <summary>
        /// Runs when the control-info animation completes. Unsubscribing first keeps it from
        /// loading the scene a second time.
        /// </summary>
        private void OnAnimationState_Complete(Spine.TrackEntry trackEntry)
        {
            _infoAnimation.AnimationState.Complete -= OnAnimationState_Complete;
            // Goto Next Scene
            GotoNextScene(_nextButtonId);
        }

        public void OnSpineEvent(Spine.TrackEntry TrackEntry, float Time, SpineEventData Data)
        {
            
        }
    }
}
