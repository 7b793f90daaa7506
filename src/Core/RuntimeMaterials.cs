using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Çalışma anında renkli materyal üretir: önce URP Lit, yoksa URP Unlit, en son
    /// Sprites/Default shader'ı kullanılır. Shader bir kez bulunup her materyal için
    /// yeniden kullanılır.
    /// </summary>
    public static class RuntimeMaterials
    {
        /// <summary>
        /// The shader is looked up once and kept for all later calls; the fallbacks apply only if
        /// the URP shaders are missing.
        /// </summary>
        private static Shader litShader;

        public static Material Lit(Color color)
        {
            if (litShader == null)
            {
                litShader = Shader.Find("Universal Render Pipeline/Lit");
                if (litShader == null)
                {
                    litShader = Shader.Find("Universal Render Pipeline/Unlit");
                }
                if (litShader == null)
                {
                    litShader = Shader.Find("Sprites/Default");
                }
            }

            var mat = new Material(litShader);
            // Both colour names are set because URP shaders use _BaseColor and Sprites/Default
            // uses _Color.
            if (mat.HasProperty("_BaseColor"))
            {
                mat.SetColor("_BaseColor", color);
            }
            if (mat.HasProperty("_Color"))
            {
                mat.SetColor("_Color", color);
            }
            return mat;
        }

        public static void Apply(Renderer renderer, Color color)
        {
            if (renderer != null)
            {
                // Every call builds a new material, so renderers never share one through this
                // method.
                renderer.sharedMaterial = Lit(color);
            }
        }
    }
}
