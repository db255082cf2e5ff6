/*
 * Holds the Cache component from the same GameObject as Raw, fetched once in Awake.
 */
using UnityEngine;

namespace Baum2
{
    /// <summary>
    /// Baumで出力したUIのルート。
    /// </summary>
    public class UIRoot : MonoBehaviour
    {
        /// <summary>
        /// 名前からGameObjectを引くキャッシュ。
        /// </summary>
        public Cache Raw { get; private set; }

        public void Awake()
        {
            Raw = GetComponent<Cache>();
        }
    }
}
