/*
 * Holds one image tagged with a suffix. The image is stored as base64 text when built from JSON,
 * or as a Sprite when built directly. Each form is converted to the other lazily and cached in its
 * field. GetSprite decodes the base64 data on its first call, and ToJSON encodes the sprite to
 * base64 PNG on its first call.
 */
using System;
using AlreNor.Libs.JSON;
using UnityEngine;

namespace AlreNor.Services.DevTools {
    public class CachedImage : JSONBasedClass {
        private static readonly Vector2 PIVOT = new Vector2(.5f, .5f);

        private string _suffix;
        private string _image64;

        private Sprite _sprite;
        /***********************************************************************************************
         *                             Image data
         ***********************************************************************************************/

        public CachedImage() {
        }

        public CachedImage(JSONObject json) : this() {
            Init(json);
        }

        public CachedImage(string suffix, Sprite sprite) : this() {
            _suffix = suffix;
            _sprite = sprite;
        }

        public override void Init(JSONObject json) {
            _suffix = (string) json["suffix"];
            _image64 = (string) json["image64"];
        }

        public bool SuffixEquals(string suffix) {
            // A null suffix and an empty suffix count as equal, so a null stored suffix matches an
            // empty argument; otherwise the strings must match exactly, by ordinal and
            // case-sensitive comparison.
            return (string.IsNullOrEmpty(_suffix) && string.IsNullOrEmpty(suffix))
                   || (!string.IsNullOrEmpty(_suffix) && _suffix.Equals(suffix));
        }

        public Sprite GetSprite() {
            if (_sprite != null) {
                return _sprite;
            }

            // The 1x1 size is only a starting point; LoadImage resizes the texture to the decoded
            // image's own width and height.
            var texture = new Texture2D(1, 1);
            texture.LoadImage(Convert.FromBase64String(_image64));
            _sprite = Sprite.Create(texture,
                new Rect(0, 0, texture.width, texture.height),
                PIVOT);
            return _sprite;
        }

        private string GetBase64() {
            if (!string.IsNullOrEmpty(_image64)) {
                return _image64;
            }

            // This is reached when the instance was built from a Sprite; the base64 text is
            // produced once here and then reused.
            byte[] textureBytes = _sprite.texture.EncodeToPNG();
            _image64 = Convert.ToBase64String(textureBytes);
            return _image64;
        }

        public override JSONObject ToJSON() {
            var sData = new JSONObject();
            sData.Accumulate("suffix", _suffix)
                .Accumulate("image64", GetBase64());
            return sData;
        }
    }
}
