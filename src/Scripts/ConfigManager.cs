/*
 * Keeps game-wide settings in one object that is carried across scene loads. Temporary integer
 * parameters live in a dictionary for as long as the program runs. Persistent parameters are
 * passed through to SaveData. Sound volume and mute are stored among the persistent parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ALDAREX
{

/// <summary>
/// ゲームレベルでのコンフィグ管理。
/// </summary>
public class ConfigManager : SingletonMonoBehaviour<ConfigManager>, IConfigSound {

    [SerializeField]
    [Tooltip("解像度を初期設定するか？")]
    bool _initResolution = true;

    [SerializeField]
    [Tooltip("解像度")]
    Vector2Int _resolution = new Vector2Int(720,960);

    [SerializeField]
    [Tooltip("全画面化")]
    bool _fullScreen;

	/// <summary>
	/// Awakeイベント。
	/// </summary>
	void Awake()
	{
        // A second copy, such as one placed in another scene, destroys itself, so the first
        // instance and its temporary parameters stay in use.
        if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }
		DontDestroyOnLoad(gameObject);

        // Applies _resolution, 720 x 960 by default, together with the _fullScreen setting.
        if (_initResolution)
            InitResolutions();
	}

	/// <summary>
	/// Startイベント
	/// </summary>
	void Start()
	{
    }

    void InitResolutions() {
        Screen.SetResolution(_resolution.x,_resolution.y,_fullScreen);
    }

    public void SetParam(string key,int data) {
        _tempParams[key] = data;
    }

    /// <summary>
    /// Returns def for any key never set; for example, GetParam("ShowUI", 0) gives 0 on a fresh
    /// start.
    /// </summary>
    public int GetParam(string key, int def=0) {
        if(_tempParams.ContainsKey(key))
            return _tempParams[key];
        return def;
    }

    public void SetSaveParam(string key, int data) {
        SaveData.SetInt(key,data);
    }

    public int GetSaveParam(string key,int def) {
        return SaveData.GetInt(key,def);
    }

    public void ResetSaveParams() {
        SaveData.Clear();
    }

    public bool Save() {
        SaveData.Save();
        return true;
    }

    public void Load() {
        
    }

    public void EnumrateSaveParams(UnityAction<string,string>ev) {
        SaveData.Enumrate(ev);
    }

    public string SavePath => SaveData.SavePath;

    /// <summary>
    /// Stored as a percentage under Volume{type}. A stored 80 reads back as 0.8, and an unset key
    /// reads back as 1.
    /// </summary>
    public float GetVolume(ELSoundManager.VolumeType type) {
        return GetSaveParam($"Volume{type}", 100) / 100f;
    }

    public void SetVolume(ELSoundManager.VolumeType type, float volume, bool save) {
        // Rounds to a whole percentage; for example, 0.754 is stored as 75.
        SetSaveParam($"Volume{type}", Mathf.RoundToInt(volume * 100));
        if (save)
            Save();
    }

    public bool isMuteSound() {
        return GetSaveParam("Mute", 0) != 0;
    }

    /// <summary>
    /// Only updates SaveData; unlike SetVolume, it never calls Save.
    /// </summary>
    public void MuteSound(bool mute) {
        SetSaveParam("Mute", mute ? 1 : 0);
    }

    /// <summary>
    /// Holds SetParam values in memory only. They are lost when the program exits but survive scene
    /// loads because the object is kept with DontDestroyOnLoad.
    /// </summary>
    Dictionary<string,int>_tempParams = new Dictionary<string, int>();

}

public class ELUISTRINGID
{
	public uint id;
	public string text;
};

}
