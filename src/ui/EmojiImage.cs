/*
 * A maskable UI graphic whose mesh population, material update and geometry update all do nothing,
 * so it sets no mesh or material itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ui {
    public class EmojiImage : MaskableGraphic {
        protected EmojiImage() {
            useLegacyMeshGeneration = false;
        }

        protected override void OnPopulateMesh(VertexHelper vh) {
        }

        protected override void UpdateMaterial() {
        }

        protected override void UpdateGeometry() {
        }
    }
}
