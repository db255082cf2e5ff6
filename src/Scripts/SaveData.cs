/*
 * Keeps integers by string key in a dictionary loaded from a key=value text file under the
 * persistent data path. Data reloads whenever SavePath differs from the path last loaded, dropping
 * unsaved changes. SetInt and Clear change only memory, and Save writes the whole dictionary back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace ALDAREX
{

/// <summary>
/// セーブデータ(キーと整数値をファイルに保存する)。
/// </summary>
public static class SaveData {

    /// <summary>
    /// 保存ファイルのパス。
    /// </summary>
    public static string SavePath => Path.Combine(Application.persistentDataPath, "savedata.txt");

    /// <summary>
    /// 保存値。
    /// </summary>
    static Dictionary<string,int> _data;

    /// <summary>
    /// 読み込んだファイルのパス。
    /// </summary>
    static string _loadedPath;

    /// <summary>
    /// 保存値(保存先が変わったら読み直す)。
    /// </summary>
    static Dictionary<string,int> Data {
        get {
            if (_loadedPath != SavePath)
                Load();
            return _data;
        }
    }

    static void Load() {
        _loadedPath = SavePath;
        _data = new Dictionary<string, int>();
        if (!File.Exists(_loadedPath))
            return;
        foreach (var line in File.ReadAllLines(_loadedPath)) {
            var kv = line.Split('=');
            // "a=3" is kept, while "a=b" and "a=1=2" are skipped; a later line with the same key
            // overwrites an earlier one.
            if (kv.Length == 2 && int.TryParse(kv[1], out var v))
                _data[kv[0]] = v;
        }
    }

    public static void SetInt(string key, int data) {
        Data[key] = data;
    }

    public static int GetInt(string key, int def) {
        return Data.TryGetValue(key, out var v) ? v : def;
    }

    public static void Clear() {
        Data.Clear();
    }

    public static void Save() {
        // The folder is created first so that writing does not fail when it is missing.
        Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        File.WriteAllLines(SavePath, Data.Select(kv => $"{kv.Key}={kv.Value}"));
    }

    public static void Enumrate(UnityAction<string,string> ev) {
        // Looping over a copy lets the callback change the data without breaking the loop.
        foreach (var kv in Data.ToList())
            ev(kv.Key, kv.Value.ToString());
    }
}

}
