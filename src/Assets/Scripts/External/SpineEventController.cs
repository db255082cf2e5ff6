/*
 * Connects a Spine AnimationState on the same GameObject to configured event data. Start
 * subscribes to Event and Complete. Each event whose name matches an enabled SpineEventData entry
 * goes to the registered UnityEvent, and when auto-play is on that entry's audio is played as a
 * sound effect through ELSoundManager. Events can be ignored for a delay after Start. A configured
 * animation sequence is queued on track 0 at Start and on each later enable. Audio paths from the
 * event data are pre-cached in the sound manager with their extensions dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Spine;
using Spine.Unity;
using AnimationState = Spine.AnimationState;
using TrackEntry = Spine.TrackEntry;
using DG.Tweening;

namespace ALDAREX
{
/// <summary>イベントパラメーター</summary>
[Serializable]
public class SpineEventData
{
    /// <summary>イベント名</summary>
    public string Name;
    /// <summary>イベントが有効か？</summary>
    public bool enable;
    /// <summary>パラメーターint</summary>
    public int Int;
    /// <summary>パラメーターfloat</summary>
    public float Float;
    /// <summary>パラメーターstring</summary>
    public string String;

    /// <summary>音声名</summary>
    public string AudioPath;
    public float Volume;
    public float Balance;
}

/// <summary>
/// Spineアニメーションイベントのハンドラークラス
/// </summary>
public class SpineEventController : MonoBehaviour
{
    /// <summary>デバッグログ表示</summary>
    [SerializeField, Tooltip("デバッグログ表示")]
    private bool _debugLog = false;
    /// <summary>最初のアニメーション開始までの遅延</summary>
    [SerializeField, Tooltip("最初のアニメーション開始までの遅延時間")]
    private float _initDelay = 0.1f;
    /// <summary>無視するイベント呼び出しまでの時間(0以下で指定なし)</summary>
    [SerializeField, Tooltip("イベントを無視する時間(0以下で指定なし)")]
    private float _ignoreEventDelay = -1f;
	/// <summary>アニメーション再生を差し替えるアニメーション名</summary>
	[SerializeField, Tooltip("OnEnable呼び出し時にセットするアニメーション")]
	private List<string> _onEnableAnimations = new List<string>();
	/// <summary>
	/// Applies only to the last animation in the list; the earlier ones never loop.
	/// </summary>
	[SerializeField, Tooltip("OnEnable呼び出し時にセットする最後のアニメーションがループするか？")]
    private bool _onEnableAnimationLoop = true;
    /// <summary>サウンドを自動再生</summary>
    [SerializeField, Tooltip("サウンドイベントを自動再生")]
    private bool _soundEventAutoPlay = true;
    /// <summary>イベントパラメーター</summary>
    [SerializeField, Space(15)]
    private List<SpineEventData> _eventData = new List<SpineEventData>();

    /// <summary>AnimationState取得用</summary>
	private IAnimationStateComponent _stateComp;
    /// <summary>コールバック</summary>
    private UnityEvent<SpineEventController, TrackEntry, float, SpineEventData> _eventCall;
	private UnityEvent<SpineEventController, TrackEntry> _completeCall;

	/// <summary>
	/// True while the start-up delay runs; the Event listener forwards nothing during that time.
	/// </summary>
	private bool _ignoreEventFlag;

	private void Start()
	{
        // 指定秒数はイベントを無視する処理
        if (this._ignoreEventDelay > 0)
        {
            _ignoreEventFlag = true;
            // The final true makes the delay count in real time, so Time.timeScale does not
            // stretch it.
            DOVirtual.DelayedCall(this._ignoreEventDelay, () => { this._ignoreEventFlag = false; }, true);
        }

        //  アニメーション設定
        this._stateComp = this.GetComponent<IAnimationStateComponent>();
		// Without an IAnimationStateComponent no listeners are attached and no animation is set,
		// but sound preloading below still runs.
		if (this._stateComp != null)
		{

            // イベントリスナー登録
            AnimationState animation = this._stateComp.AnimationState;

            animation.Event += (t, e) =>
            {
                // Events whose name is not listed, or whose entry is disabled, are dropped
                // entirely.
                if (!this._ignoreEventFlag)
                {
                    // イベントがあるか確認
                    if (this._eventData.Any(m => m.Name == e.Data.Name && m.enable))
                    {
                        var data = this._eventData.Find(m => m.Name == e.Data.Name);
                        // サウンドイベントのみ自動再生する設定の場合
                        if (this._soundEventAutoPlay)
                        {
                            // 音声プレビュー
                            if (!string.IsNullOrEmpty(data.AudioPath))
                                PlaySoundData(data.AudioPath, data.Volume, data.Balance);
                        }
                        // コールバック
                        this._eventCall?.Invoke(this, t, e.Time, data);
                    }
                }
            };
            // Forwards each completion on any track to the callback registered with SetComplete.
            animation.Complete += (t) => { 
                if(this._completeCall != null)
                    this._completeCall.Invoke(this, t); 
            };
            // アニメーションセット
            this.SetEnableAnimations();
		}

        // サウンドの先読み
        if (this._soundEventAutoPlay)
            this.PreLoadSounds();
	}

    private void OnEnable()
    {
        // Unity calls OnEnable before Start, when _stateComp is still null, so the first sequence
        // is set in Start and later re-enables replay it.
        this.SetEnableAnimations();
    }

    /// <summary>
    /// OnEnableイベントで指定したアニメーションに切り替える処理
    /// </summary>
    private void SetEnableAnimations()
    {
        // 指定したアニメーションでアニメーションを開始する
		if (this._stateComp != null && this._onEnableAnimations.Any())
		{
            // Empty names are skipped. A list holding only empty names passes the Any() check but
            // sets nothing, because index stays 0.
            var animations = this._onEnableAnimations.Where(s => !string.IsNullOrEmpty(s));
            var isStart = true;
            var animCount = animations.Count();
            var index = 0;
            foreach (var anim in animations)
            {
                index++;
                if (isStart)
                {
                    // With no delay, the first animation replaces track 0 at once. Otherwise track
                    // 0 is emptied and the first animation is queued behind it with _initDelay as
                    // its delay. For example, [Intro, Idle] with loop on plays Intro once and then
                    // loops Idle.
                    if (this._initDelay <= 0f)
                        this._stateComp.AnimationState.SetAnimation(0, anim, index == animCount ? this._onEnableAnimationLoop : false);
                    else
                    {
                        this._stateComp.AnimationState.SetEmptyAnimation(0, 0);
                        this._stateComp.AnimationState.AddAnimation(0, anim, index == animCount ? this._onEnableAnimationLoop : false, this._initDelay);
                    }
                    isStart = false;
                }
                else
                {
                    // Each later animation is queued after the previous one with no extra delay.
                    this._stateComp.AnimationState.AddAnimation(0, anim, index == animCount ? this._onEnableAnimationLoop : false, 0);
                }
            }

            // When the final animation does not loop, an empty animation is queued so track 0
            // clears once it ends.
            if(index > 0 && !this._onEnableAnimationLoop)
                this._stateComp.AnimationState.AddEmptyAnimation(0, 0, 0);

            // Restores white colour on a SkeletonGraphic and a time scale of 1 on whichever
            // component type is present, and on the AnimationState.
            var g = (this._stateComp as SkeletonGraphic);
            if (g != null)
            {
                g.color = Color.white;
                g.timeScale = 1f;
            }
            else
            {
                var a = (this._stateComp as SkeletonAnimation);
                if (a != null)
                {
                    a.timeScale = 1f;
                }
            }
            this._stateComp.AnimationState.TimeScale = 1f;
            if (index > 0)
                this._stateComp.AnimationState.GetCurrent(0).MixDuration = 0;
        }
    }

    /// <summary>
    /// SpineイベントコールバックをUnityEvent型として登録
    /// </summary>
    /// <param name="cb"></param>
    /// <returns></returns>
    public void SetEvent(UnityEvent<SpineEventController, TrackEntry, float, SpineEventData> cb)
    {
        // Only one callback is kept; a later call replaces it, and null clears it.
        this._eventCall = cb;
    }

	/// <summary>
	/// SpineイベントコールバックをUnityEvent型として登録
	/// </summary>
	/// <param name="cb"></param>
	/// <returns></returns>
	public void SetComplete(UnityEvent<SpineEventController, TrackEntry> cb)
	{
		this._completeCall = cb;
	}

	/// <summary>
	/// アニメーションイベント情報を取得する
	/// </summary>
	/// <param name="eventName"></param>
	public SpineEventData Find(string eventName)
    {
        // Returns the first entry with this name, enabled or not, or null when there is none.
        if (this._eventData.Any(m => m.Name == eventName))
        {
            return this._eventData.Find(m => m.Name == eventName);
        }
        return null;
    }

    /// <summary>
    /// サウンドデータの試聴
    /// </summary>
    /// <param name="name"></param>
    /// <param name="volume"></param>
    /// <param name="balance"></param>
    /// <returns></returns>
    private bool PlaySoundData(string name, float volume, float balance)
    {
        // 拡張子を切り落としてイベントを呼び出す
        var t = name.Split('.');
        // Only the part before the first dot is used, e.g. "voice/hit.wav" plays "voice/hit". The
        // volume and balance arguments are not passed on to the manager.
        if (t.Length > 0)
        {
            // ?. skips the call when GetInstance returns null. The name plays through
            // PlaySoundEffect, using a loaded pool or the SE shared channel.
            ELSoundManager.GetInstance()?.PlaySoundEffect(t[0]);
            return true;
        }
        return false;
    }

    /// <summary>
    /// サウンドデータをプリロードキャッシュする
    /// </summary>
    private void PreLoadSounds()
    {
        // Strips extensions the same way as PlaySoundData so the cached names match the ones
        // played. AddTempCaches loads only names that are registered as sound sources.
        var cache = this._eventData.Where(e => !string.IsNullOrEmpty(e.AudioPath)).Select(a => a.AudioPath.Split('.')[0]).ToList();
        ELSoundManager.GetInstance()?.AddTempCaches(cache);
    }
}
}
