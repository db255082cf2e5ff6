using UnityEngine;

namespace ALDAREX
{

/// <summary>
/// シーンに1つだけ置くMonoBehaviourの基底クラス。
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {

    /// <summary>
    /// インスタンス。
    /// </summary>
    static T _instance;

    /// <summary>
    /// シーンのインスタンス(最初に参照した時に探す)。
    /// </summary>
    public static T Instance {
        get {
            if (_instance == null)
                _instance = FindObjectOfType<T>();
            return _instance;
        }
    }

    /// <summary>
    /// インスタンスを取得する。
    /// </summary>
    public static T GetInstance() {
        return Instance;
    }
}

}
