/*
 * Holds an emoji atlas asset: a texture and material, names paired by index with rects, link
 * styling settings, and a lazily built name-to-index lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ui {
    public class EmojiConfig : ScriptableObject {
        public Texture texture;
        public Material material;
        public string[] names;
        public Rect[] rects;

        public bool doNotTintHrefText;

        public float sizeFactor = 1.3f;
        public Color hrefColor = Color.blue;

        private Dictionary<string, int> map_ = null;
        public Dictionary<string, int> map {
            get {
                // Built once on first read and cached, so later edits to names are not reflected;
                // stays null while names is null. Duplicates keep the last index: {"a","b","a"}
                // maps "a" to 2.
                if (null == map_ && null != names) {
                    map_ = new Dictionary<string, int>();
                    for (var i = 0; i < names.Length; i++) {
                        map_[names[i]] = i;
                    }
                }
                return map_;
            }
        }
    }
}
