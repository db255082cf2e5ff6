/*
 * Plays sounds by name or numeric ID through AudioSource components added to the manager's own
 * GameObject. Awake keeps a single persistent instance. It creates sources for preloaded entries
 * and for four shared single-source channels, "*SE", "*BGM", "*VOICE" and "*SYSTEM", both kept in
 * _loadedAudio. A loaded sound rotates through its own pooled sources. Any other sound is loaded
 * from Resources when played and put on the shared channel for its type. Volumes come from an
 * IConfigSound component on the same object, scaled by Master, or from _defaultVolumes when that
 * component is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ALDAREX
{
    /// <summary>サウンド再生クラス</summary>
    public class ELSoundManager : SingletonMonoBehaviour<ELSoundManager>, ISetupFloatUI, ISetupBoolUI
    {
        /// <summary>音源クラス</summary>
        [Serializable]
        public class ELSoundSource
        {
            /// <summary>音源ファイルパス</summary>
            [AssetFileName, Tooltip("サウンドリソース名(ドロップ可能)")]
            public string name;
            /// <summary>サウンド固有ID</summary>
            public int uniqueID; // サウンド固有ID
            /// <summary>サウンド種類</summary>
            public ELSoundManager.VolumeType type;
            /// <summary>メモリー領域事前確保</summary>
            public bool preLoad;
            /// <summary>同時発音数</summary>
            public int maxInstance;
        }

        /// <summary>ログ表示</summary>
        [SerializeField, Tooltip("ログ表示")]
        private bool _showLog = false;
        /// <summary>読み込み先のディレクトリ</summary>
        [SerializeField, Tooltip("Soundデータを格納するResources下のパス名")]
        private string _resourcePath = "Sounds/";
        /// <summary>サウンドソースリスト</summary>
        [SerializeField, ELSoundManagerLine, Tooltip("Soundデータ")]
        private List<ELSoundSource> _soundSource = new List<ELSoundSource>();
        /// <summary>設定用コンフィグマネージャー</summary>
        private IConfigSound _configManager;

        /// <summary>サウンド種類(ミキサー)</summary>
        public enum VolumeType
        {
            /// <summary>
            /// The order of the first four values is relied on. InitSounds creates _commonAudio
            /// with index equal to (int)type, and Play/PlayID index it by type after mapping
            /// Default and Master away. So SoundEffect through System are channels 0 to 3.
            /// </summary>
            SoundEffect,
            BGM,
            Voice,
            System,
            Master,
            Default
        };

        /// <summary>サウンドインスタンスリスト</summary>
        public class AudioInstance
        {
            public string name;
            public int uniqueID; // サウンド固有ID
            public VolumeType type;
            /// <summary>
            /// Advanced modulo data.Count after each play, so with three sources playback uses 0,
            /// 1, 2, 0, and so on. With one source it stays at 0.
            /// </summary>
            public int current; // データリストのポインタ
            public List<AudioSource> data;
        };

        /// <summary>各サウンドのボリューム初期値(GetVolumeに値がない場合)</summary>
        private float[] _defaultVolumes = new float[]
        {
            1.0f, 0.9f, 1.0f, 0.75f, 1.0f
        };
        /// <summary>共通AudioSource</summary>
        private List<AudioInstance> _commonAudio = new List<AudioInstance>();
        /// <summary>ロード済みサウンドリスト</summary>
        private Dictionary<string, AudioInstance> _loadedAudio = new Dictionary<string, AudioInstance>();

        /// <summary>
        /// AudioManager初期化
        /// </summary>
        private void Awake()
        {
            // EL.SingletonMonoBehaviour クラスから派生
            if (ELSoundManager.Instance != this)
            {
                // Destroy(this) removes only this component, not its GameObject. The early return
                // keeps the duplicate from adding any AudioSources.
                Destroy(this);
                return;
            }

            // Keeps this object, with every AudioSource added to it, alive across scene loads.
            DontDestroyOnLoad(this.gameObject);

            InitSounds();
        }

        /// <summary>
        /// AudioSource生成と初期サウンドの読み込み
        /// </summary>
        private void InitSounds()
        {
            // コンフィグクラスを登録
            _configManager = this.GetComponent<IConfigSound>();

            // Normalises the folder so it can be concatenated directly with a sound name, e.g.
            // "Sounds" becomes "Sounds/". An empty path stays empty, so names are then loaded from
            // the Resources root.
            if (!string.IsNullOrEmpty(this._resourcePath) && !this._resourcePath.EndsWith(@"/"))
            {
                this._resourcePath += @"/";
            }

            // ミキサー以外はプリロードフラグがONのものを読み込む
            foreach (var ss in this._soundSource)
            {
                // Only named, preloaded, non-Master entries get sources now. The others are loaded
                // later by AddTempCaches or played through the shared channels.
                if (ss.type != VolumeType.Master && !string.IsNullOrEmpty(ss.name) && ss.preLoad)
                    LoadSound(ss);
            }

            //  ミキサーは共通音源として最初に読み込んでおく
            var audioNames = new string[]
            {
                "*SE", "*BGM", "*VOICE", "*SYSTEM",
            };
            // A single ELSoundSource is reused for all four channels. This works because LoadSound
            // copies its name, type and ID into a fresh AudioInstance on every call.
            var sound = new ELSoundSource();
            sound.maxInstance = 1;
            // With preLoad false, LoadSound assigns no clip. A channel gets a clip only when Play
            // or PlayID puts one on it.
            sound.preLoad = false;
            sound.uniqueID = 0;
            for (int ii = 0; ii < audioNames.Length; ii++)
            {
                sound.name = audioNames[ii];
                // The loop index doubles as the VolumeType, so "*SE" gets SoundEffect (0) and
                // "*SYSTEM" gets System (3).
                sound.type = (VolumeType)ii;
                var result = LoadSound(sound);
                // LoadSound has also registered the channel in _loadedAudio, so Stop(type),
                // StopAll, ChangeVolume and PlayID's scan of loaded sounds reach it too.
                this._commonAudio.Add(result);
            }
        }

        /// <summary>
        /// サウンドリソースのロードと音声ストアへの格納
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="forceLoad">プリロード対象外のものを強制的に読み込む場合に使用</param>
        /// <returns></returns>
        private AudioInstance LoadSound(ELSoundSource ss, bool forceLoad = false)
        {
            AudioClip clip = null;
            // Resources.Load is cast with as, so a missing or non-audio asset leaves clip null and
            // the sources are created silent.
            if (ss.preLoad | forceLoad)
                clip = Resources.Load(this._resourcePath + ss.name) as AudioClip;

            AudioInstance instance = new AudioInstance();
            instance.name = ss.name;
            instance.type = ss.type;
            instance.uniqueID = ss.uniqueID;
            instance.current = 0;
            instance.data = new List<AudioSource>();

            // A maxInstance of zero or less still gets one source. For example, maxInstance 3 adds
            // three AudioSource components, so three overlapping plays are possible.
            int maxInstance = ss.maxInstance > 0 ? ss.maxInstance : 1;
            for (int ii = 0; ii < maxInstance; ii++)
            {
                AudioSource asrc = gameObject.AddComponent<AudioSource>();
                asrc.playOnAwake = false;
                if (ss.preLoad | forceLoad)
                    asrc.clip = clip;
                // BGM sources start out looping. Every play overwrites loop anyway.
                asrc.loop = ss.type == VolumeType.BGM;

                instance.data.Add(asrc);
            }

            // The indexer overwrites any earlier entry with the same name instead of throwing.
            this._loadedAudio[ss.name] = instance;

            return instance;
        }

        /// <summary>
        /// プリロードを対象外のサウンドリソースを一時的にキャッシュする
        /// </summary>
        /// <param name="names"></param>
        public void AddTempCaches(List<string> names)
        {
            // Names without a matching _soundSource entry are ignored. Matching names are loaded
            // with forceLoad, so they get their clip even when preLoad is false.
            foreach (var soundName in names)
            {
                // ロード済みの場合はロードしない
                if (this._loadedAudio.ContainsKey(soundName))
                    continue;

                var ss = _soundSource.Find(m => m.name == soundName);
                if (ss != null)
                {
                    this.LoadSound(ss, true);
                }
            }
        }

        /// <summary>
        /// 一時的に作成したキャッシュを破棄する
        /// </summary>
        public void ClearTempCaches()
        {
            // Only entries that match a _soundSource item with preLoad false are removed.
            // Preloaded sounds and entries with no matching item stay.
            var removeList = new List<string>();
            foreach (var aud in this._loadedAudio)
            {
                var ss = _soundSource.Find(m => m.name == aud.Key);
                if (ss != null)
                {
                    if (!ss.preLoad)
                    {
                        // AudioSourceを消して再利用しない対象としてリストに入れる
                        foreach (var asrc in aud.Value.data)
                        {
                            asrc.clip = null;
                            UnityEngine.GameObject.Destroy(asrc);
                        }
                        aud.Value.data.Clear();
                        // Keys are collected here and removed after the loop, because removing
                        // from a Dictionary while enumerating it throws InvalidOperationException.
                        removeList.Add(aud.Key);
                    }
                }
            }

            foreach (var nd in removeList)
            {
                this._loadedAudio[nd] = null;
                this._loadedAudio.Remove(nd);
            }

            // アセットストア破棄
            Resources.UnloadUnusedAssets();
        }

        /// <summary>ボリューム取得</summary>
        /// <param name="type">サウンド種類</param>
        /// <returns>取得された音量</returns>
        public float GetVolume(VolumeType type, bool raw = false)
        {
            // With a config component, a non-raw volume is the type's setting times Master, or 0
            // while muted; e.g. BGM 0.8 with Master 0.5 gives 0.4. Without the component, the
            // fixed default for the type is returned, with no mute or Master scaling.
            if (_configManager != null)
            {
                var volume = _configManager.GetVolume(type);
                if (raw || type == VolumeType.Master) // Masterの場合とRAWで取る場合は設定値をそのまま
                    return volume;
                else
                    return IsMute() ? 0.0f : (volume * _configManager.GetVolume(VolumeType.Master)); // Master以外は、設定値 x Master値で取る
            }
            else
                return _defaultVolumes[(int)type];
        }

        /// <summary>
        /// 汎用サウンドを再生する
        /// </summary>
        /// <param name="uniqueID"></param>
        public void PlaySoundID(int uniqueID)
        {
            // Default means the sound keeps the type it was registered with, which decides its
            // volume and shared channel.
            this.PlayID(VolumeType.Default, uniqueID);
        }

        /// <summary>
        /// 汎用サウンドを再生するループで再生する
        /// </summary>
        /// <param name="uniqueID"></param>
        public void PlayLoopSoundID(int uniqueID)
        {
            this.PlayID(VolumeType.Default, uniqueID, true);
        }

        /// <summary>
        /// SEを再生する
        /// </summary>
        /// <param name="soundName"></param>
        public void PlaySoundEffect(string soundName)
        {
            // Play resolves the name: a loaded pool if there is one, otherwise the shared channel
            // for the type.
            this.Play(VolumeType.SoundEffect, soundName);
        }
        public void PlaySoundEffectID(int uniqueID)
        {
            this.PlayID(VolumeType.SoundEffect, uniqueID);
        }

        /// <summary>
        /// BGMを再生する
        /// </summary>
        /// <param name="soundName"></param>
        public void PlayBGM(string soundName)
        {
            this.Play(VolumeType.BGM, soundName, true);
        }
        public void PlayBGMID(int uniqueID)
        {
            this.PlayID(VolumeType.BGM, uniqueID, true);
        }

        /// <summary>
        /// ボイスを再生する
        /// </summary>
        /// <param name="soundName"></param>
        public void PlayVoice(string soundName)
        {
            this.Play(VolumeType.Voice, soundName);
        }
        public void PlayVoiceID(int uniqueID)
        {
            this.PlayID(VolumeType.Voice, uniqueID);
        }

        /// <summary>
        /// システム音を再生する
        /// </summary>
        /// <param name="soundName"></param>
        public void PlaySystemSound(string soundName)
        {
            this.Play(VolumeType.System, soundName);
        }
        public void PlaySystemSoundID(int uniqueID)
        {
            this.PlayID(VolumeType.System, uniqueID);
        }

        /// <summary>
        /// 指定IDのいずれかを再生する
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="loop"></param>
        public int PlayMultiSoundID(int[] ids, bool loop = false)
        {
            if (ids == null || ids.Length == 0)
                return 0;

            // Random.Range with int arguments excludes the maximum, so num runs from 0 to Length-1
            // with equal chance. The played ID is returned, or 0 on failure, so 0 doubles as the
            // failure value.
            var num = UnityEngine.Random.Range(0, ids.Length);
            
            if (this.PlayID(VolumeType.Default, ids[num], loop))
                return ids[num];
            else
                return 0;
        }


        /// <summary>
        /// サウンド再生のラッパー
        /// </summary>
        /// <param name="type"></param>
        /// <param name="soundName"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        private bool Play(VolumeType type, string soundName, bool loop = false)
        {
            if (string.IsNullOrEmpty(soundName))
                return false;

            // 下記条件にあてはまったらIDでの呼び出しに切り替える
            if (soundName.StartsWith("*"))
            {
                // A name starting with '*' is read as '*' followed by a decimal ID, e.g. "*12"
                // plays ID 12. Int32.Parse throws FormatException when the rest is not a number.
                return this.PlayID(type, Int32.Parse(soundName.Substring(1)), loop);
            }

            // ロード済みから再生
            if (_loadedAudio.ContainsKey(soundName))
            {
                // A loaded sound played as Default or Master takes its registered type, which
                // picks its volume.
                if (type == VolumeType.Default || type == VolumeType.Master)
                    type = _loadedAudio[soundName].type;

                // Mute stops every type except BGM from starting. BGM still starts, but GetVolume
                // gives it volume 0 while muted.
                if (IsMute() && type != VolumeType.BGM)
                    return false;

                // Takes the next source in the rotation. Calling Play on it restarts that source
                // if it was still playing, while the pool's other sources carry on.
                AudioSource asrc = _loadedAudio[soundName].data[_loadedAudio[soundName].current];
                asrc.volume = GetVolume(type);
                asrc.loop = loop;
                asrc.Play();
                _loadedAudio[soundName].current = (_loadedAudio[soundName].current + 1) % _loadedAudio[soundName].data.Count;
                return true;
            }

            //  共通音源で再生
            if (type == VolumeType.Default || type == VolumeType.Master)
                type = VolumeType.SoundEffect;

            if (IsMute() && type != VolumeType.BGM)
                return false;

            // Sounds that are not loaded use the shared channel for their type, with idx from 0 to
            // 3. The clip is loaded from Resources on every such call and replaces what the
            // channel held, cutting off its current sound.
            int idx = (int)type;
            AudioClip clip = Resources.Load(this._resourcePath + soundName) as AudioClip;
            if (clip != null)
            {
                // Recording the name lets IsPlay(name) and Stop(name) find this channel.
                _commonAudio[idx].name = soundName; // 使用した名前をセットする
                // Set to 0 because PlayID rejects ID 0, so an ID played earlier on this channel no
                // longer matches in PlayID or StopID.
                _commonAudio[idx].uniqueID = 0; // 名前での再生はIDを持たない
                _commonAudio[idx].data[0].clip = clip;
                _commonAudio[idx].data[0].volume = GetVolume(type);
                _commonAudio[idx].data[0].loop = loop;
                _commonAudio[idx].data[0].Play();
                return true;
            }

            // Reached when the resource is missing or is not an AudioClip.
            return false;
        }

        /// <summary>
        /// サウンドリソースからパラメーターで指定されたサウンドの再生を開始します。
        /// </summary>
        /// <param name="type"></param>
        /// <param name="uniqueID"></param>
        /// <param name="loop"></param>
        /// <returns></returns>
        private bool PlayID(VolumeType type, int uniqueID, bool loop = false)
        {
            // 0 is the ID that name-played channels carry, so rejecting it here keeps the scan
            // below from matching them.
            if (uniqueID == 0)
                return false;

            //  ロード済みのサウンドをチェック
            foreach (var pair in this._loadedAudio)
            {
                var aud = pair.Value;
                // This also matches a shared channel that last played this ID. A repeated ID then
                // replays the clip still on that channel without another Resources.Load. The first
                // match in enumeration order wins.
                if (aud.uniqueID == uniqueID)
                {
                    if (type == VolumeType.Default || type == VolumeType.Master)
                        type = aud.type;

                    if (IsMute() && type != VolumeType.BGM)
                        return false;

                    AudioSource asrc = aud.data[aud.current];
                    asrc.volume = this.GetVolume(type);
                    asrc.loop = loop;
                    asrc.Play();
                    aud.current = (aud.current + 1) % aud.data.Count;
                    return true;
                }
            }

            //  サウンドソース登録済みの対象を読み込む
            foreach (var ss in this._soundSource)
            {
                // A registered but unloaded ID plays on its type's shared channel. If its resource
                // fails to load, the search continues with later sources that carry the same ID.
                if (ss.uniqueID == uniqueID)
                {
                    if (type == VolumeType.Default || type == VolumeType.Master)
                        type = ss.type;

                    if (IsMute() && type != VolumeType.BGM)
                        return false;

                    //  共通音源で再生
                    int idx = (int)type;

                    AudioClip clip = Resources.Load(this._resourcePath + ss.name) as AudioClip;
                    if (clip != null)
                    {
                        if (_commonAudio[idx].data[0].isPlaying)
                            _commonAudio[idx].data[0].Stop();

                        _commonAudio[idx].name = ss.name;// 使用した名前をセットする
                        // Storing the ID lets later PlayID and StopID calls for this ID find the
                        // channel through _loadedAudio.
                        _commonAudio[idx].uniqueID = uniqueID;// 使用したIDをセットする
                        _commonAudio[idx].data[0].clip = clip;
                        _commonAudio[idx].data[0].volume = GetVolume(type);
                        _commonAudio[idx].data[0].loop = loop;
                        _commonAudio[idx].data[0].Play();
                        return true;
                    }
                }
            }

            // Reached when the ID is unknown, or when every matching resource failed to load.
            return false;
        }

        /// <summary>
        /// サウンドの再生状態を取得する
        /// </summary>
        /// <param name="soundName">サウンド名</param>
        /// <returns></returns>
        public bool IsPlay(string soundName)
        {
            // For a loaded name, any of its pooled sources counts as playing. For any other name,
            // a shared channel counts only while its last recorded name equals the given name.
            if(string.IsNullOrEmpty(soundName))
                return false;

            if (_loadedAudio.ContainsKey(soundName))
            {
                foreach (var snd in _loadedAudio[soundName].data)
                {
                    if (snd.isPlaying)
                        return true;
                }
            }
            else
            {
                foreach (var c in _commonAudio)
                {
                    foreach (var snd in c.data)
                    {
                        if (c.name == soundName && snd.isPlaying)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>サウンド再生停止</summary>
        /// <param name="soundName">サウンド名</param>
        public void Stop(string soundName)
        {
            // A loaded name stops all of its pooled sources. Any other name stops each shared
            // channel that last played that name.
            if (_loadedAudio.ContainsKey(soundName))
            {
                foreach (var snd in _loadedAudio[soundName].data)
                {
                    snd.Stop();
                }
            }
            else
            {
                foreach (var c in _commonAudio)
                {
                    if (c.name == soundName)
                        c.data[0].Stop();
                }
            }
        }

        /// <summary>サウンド再生停止</summary>
        /// <param name="type">サウンド種類</param>
        public void Stop(VolumeType type)
        {
            // Shared channels are in _loadedAudio too, so Stop(BGM), for example, also stops the
            // BGM channel.
            foreach (var sound in _loadedAudio)
            {
                if (sound.Value.type == type)
                {
                    foreach (var audiosrc in sound.Value.data)
                    {
                        if (audiosrc.isPlaying)
                            audiosrc.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// サウンドを停止する
        /// </summary>
        /// <param name="uniqueID"></param>
        public void StopID(int uniqueID)
        {
            // Stops only the first entry with the ID, because of the break. That entry may be a
            // shared channel that last played the ID.
            if (uniqueID == 0)
                return;

            foreach (var sound in _loadedAudio)
            {
                if (sound.Value.uniqueID == uniqueID)
                {
                    foreach (var audiosrc in sound.Value.data)
                    {
                        if (audiosrc.isPlaying)
                            audiosrc.Stop();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// サウンドコンフィグの音量を変更する
        /// </summary>
        /// <param name="type"></param>
        /// <param name="volume"></param>
        /// <param name="save"></param>
        public void ChangeVolume(VolumeType type, float volume, bool save)
        {
            if (_configManager != null)
            {
                // The setting is stored first, so the GetVolume calls below read the new value.
                _configManager.SetVolume(type, volume, save);
            }

            // 各サウンドに音量変化を伝搬させる
            if (type == VolumeType.BGM || type == VolumeType.Voice)
            {
                // Only sources that are playing now are updated; idle ones get their volume at
                // their next play. SoundEffect and System changes are not pushed to playing
                // sources and take effect from their next play.
                volume = GetVolume(type);
                foreach (var c in _loadedAudio)
                {
                    if (c.Value.type == type)
                    {
                        foreach (var audiosrc in c.Value.data)
                        {
                            if (audiosrc.isPlaying)
                                audiosrc.volume = volume;
                        }
                    }
                }

            }
            else if (type == VolumeType.Master)
            {
                // A Master change rescales every playing source with the effective volume for its
                // own type. For example, lowering Master from 1 to 0.5 turns a playing BGM at 0.8
                // into 0.4.
                foreach (var c in _loadedAudio)
                {
                    var sevolume = GetVolume(c.Value.type);
                    foreach (var audiosrc in c.Value.data)
                    {
                        if (audiosrc.isPlaying)
                            audiosrc.volume = sevolume;
                    }
                }
            }
        }

        /// <summary>
        /// すべてのサウンドの再生を止める
        /// </summary>
        public void StopAll()
        {
            foreach (var c in _loadedAudio)
            {
                foreach (var audiosrc in c.Value.data)
                {
                    if (audiosrc.isPlaying)
                        audiosrc.Stop();
                }
            }
        }

        /// <summary>
        /// ミュートか判定する
        /// </summary>
        /// <returns></returns>
        public bool IsMute()
        {
            // Without a config component the manager is never muted.
            return _configManager != null ? _configManager.isMuteSound() : false;
        }

        /// <summary>
        /// ミュート状態を変更する
        /// </summary>
        /// <param name="mute"></param>
        public void SetMute(bool mute)
        {
            if (_configManager != null)
            {
                _configManager.MuteSound(mute);
            }
        }

        /// <summary>
        /// FloatのUIに数字を渡す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public float GetFloatData(int index)
        {
            // The UI index is cast straight to VolumeType: 0 SE, 1 BGM, 2 Voice, 3 System, 4
            // Master. The raw value lets a slider show the stored setting rather than the
            // Master-scaled one.
            var type = (VolumeType)index;
            return GetVolume(type, true);
        }

        /// <summary>
        /// Floatデータを変更する
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        public void UpdateFloatData(int index, float data)
        {
            var type = (VolumeType)index;
            // save is true here, so the config component is asked to persist the value.
            ChangeVolume(type, data, true);
        }

        /// <summary>
        /// BoolのUIに数字を渡す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool GetBoolData(int index)
        {
            // Index 0, mute, is the only bool; any other index reads false.
            return index == 0 ? IsMute() : false;
        }

        /// <summary>
        /// Boolデータを変更する
        /// </summary>
        /// <param name="index"></param>
        /// <param name="data"></param>
        public void UpdateBoolData(int index, bool data)
        {
            if (index == 0)
            {
                this.SetMute(data);
                // Reapplies the current Master value without saving, which pushes the new mute
                // state to playing sources. GetVolume returns 0 while muted, and the real volumes
                // come back on unmute.
                this.ChangeVolume(VolumeType.Master, this.GetVolume(VolumeType.Master, true), false);
            }
        }

    }
}
