/*
 * Builds a flat list of every Transform under a root, each stored with its ancestor names, and
 * resolves slash-separated name paths against that list. CreateCache walks the hierarchy
 * depth-first and must run before Get, and ClearCache empties the list. Get matches the last path
 * element to an object's name and the earlier elements to that object's nearest ancestors,
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Baum2
{
    public class Cache : MonoBehaviour
    {
        [Serializable]
        public class CachedGameObject
        {
            public string Name;
            public GameObject GameObject;
            public string[] Path;

            public CachedGameObject(string name, GameObject go, List<string> path)
            {
                this.Name = name;
                this.GameObject = go;
                this.Path = path.ToArray();
                // Reversed so that Path[0] is the direct parent and the last item is the root. The
                // root itself gets an empty Path.
                Array.Reverse(this.Path);
            }
        };

        [SerializeField] public List<CachedGameObject> List = new List<CachedGameObject>();

        /// <summary>
        /// Create translation cache.
        /// </summary>
        public void CreateCache(Transform root, List<string> route = null)
        {
            if (route == null)
                route = new List<string>();
            this.List.Add(new CachedGameObject(root.name, root.gameObject, route));

            // route is shared through the recursion. The name is pushed before the children are
            // visited and popped afterwards, so each child copies exactly its own ancestors.
            route.Add(root.name);
            foreach (Transform child in root)
            {
                this.CreateCache(child, route);
            }
            route.RemoveAt(route.Count - 1);
        }

        /// <summary>
        /// Clear translation cache.
        /// </summary>
        public void ClearCache()
        {
            this.List.Clear();
        }

        private static readonly char[] SplitChar = { '/' };

        /// <summary>
        /// Translate name to GameObject.
        /// </summary>
        public GameObject Get(string path)
        {
            // path must be non-empty. A leading slash is dropped, so "/Root/A" is matched the same
            // way as "Root/A".
            if (path[0] == '/')
                path = path.Substring(1);
            if (path.StartsWith("./", StringComparison.Ordinal))
                path = path.Replace("./", gameObject.name + "/");
            if (path.Equals(".", StringComparison.Ordinal))
                path = gameObject.name;

            var elements = path.Split(SplitChar);
            Array.Reverse(elements);
            // After the reverse, elements[0] is the target name and the rest must equal the
            // candidate's Path from the parent outward. For example, "Panel/Button" keeps any
            // Button whose Path starts with "Panel", whatever lies above it.
            var list = this.List.FindAll(x => x.Name.Equals(elements[0], StringComparison.OrdinalIgnoreCase));
            // Iterates backwards so that RemoveAt does not shift the entries that are still
            // unchecked.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                var ok = true;
                for (var j = 1; j < elements.Length; j++)
                {
                    // ReSharper disable once InvertIf
                    if (list[i].Path.Length <= j - 1 || !list[i].Path[j - 1].Equals(elements[j], StringComparison.OrdinalIgnoreCase))
                    {
                        ok = false;
                        break;
                    }
                }
                // ReSharper disable once InvertIf
                if (!ok)
                    list.RemoveAt(i);
            }
            // When several objects match, the earliest cached one wins, which is the first in
            // depth-first order.
            return list.Count == 0 ? null : list[0].GameObject;
        }
    }
}
