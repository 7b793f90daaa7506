using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Project.UI;

namespace Project.Environment
{
    /// <summary>
    /// Brightens every scene except the main menu: scales the ambient and fog
    /// colours, thins the fog, widens point and spot light ranges, and adds a
    /// global post-exposure volume that follows the brightness setting.
    /// </summary>
    public static class FacilityBrightness
    {
        private const string MainMenuScene = "MainMenu";

        /// <summary>Multiplier on the scene's captured ambient colours.</summary>
        private const float AmbientBoost = 1.55f;

        /// <summary>Post-exposure stops added on top of the scene's own exposure.</summary>
        private const float ExposureBoost = 0.3f;

        /// <summary>Scale applied to the scene's fog density.</summary>
        private const float FogDensityFactor = 0.65f;

        /// <summary>Multiplier on the scene's captured fog colour.</summary>
        private const float FogColorBoost = 1.35f;

        /// <summary>Range multiplier for point and spot lights.</summary>
        private const float LightRangeFactor = 1.2f;

        /// <summary>
        /// Captured once per scene; Apply always scales from these, so repeated calls don't
        /// compound.
        /// </summary>
        private static bool captured;
        private static Scene preparedScene;
        private static Color baseAmbientSky;
        private static Color baseAmbientEquator;
        private static Color baseAmbientGround;
        private static Color baseFogColor;
        private static float baseFogDensity;
        private static float baseExposure;
        private static ColorAdjustments exposureOverride;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Bootstrap()
        {
            // Removing first keeps a single subscription if this runs again.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
            // The active scene may also reach HandleSceneLoaded; the preparedScene check keeps it
            // to one pass.
            Setup(SceneManager.GetActiveScene());
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Additive loads are ignored; only a full scene change is set up.
            if (mode == LoadSceneMode.Single) Setup(scene);
        }

        private static void Setup(Scene scene)
        {
            // Runs at most once per scene, because light ranges are multiplied here and would grow
            // on every repeat.
            if (!scene.IsValid() || scene == preparedScene) return;
            preparedScene = scene;
            // Reset before the menu check, so Apply does nothing in the main menu.
            captured = false;
            exposureOverride = null;

            if (scene.name == MainMenuScene) return;

            baseAmbientSky = RenderSettings.ambientSkyColor;
            baseAmbientEquator = RenderSettings.ambientEquatorColor;
            baseAmbientGround = RenderSettings.ambientGroundColor;
            baseFogColor = RenderSettings.fogColor;
            baseFogDensity = RenderSettings.fogDensity;
            // Read before the runtime volume exists so its own value isn't picked up.
            baseExposure = FindBaseExposure();
            captured = true;

            foreach (Light light in Object.FindObjectsByType<Light>(FindObjectsInactive.Include))
            {
                if (light.type == LightType.Point || light.type == LightType.Spot)
                {
                    // Done once per scene, not redone by Apply; inactive lights are included.
                    light.range *= LightRangeFactor;
                }
            }

            CreateExposureVolume();
            Apply();
        }

        /// <summary>Applies the current brightness setting to the captured scene values.</summary>
        public static void Apply()
        {
            if (!captured) return;

            float factor = GameSettings.Brightness;
            // At brightness 1 the ambient is ×1.55 and the fog colour ×1.35; at 0.25 the ambient
            // is ×0.39 but the fog ×0.68.
            float ambientFactor = AmbientBoost * factor;
            RenderSettings.ambientSkyColor = Scale(baseAmbientSky, ambientFactor);
            RenderSettings.ambientEquatorColor = Scale(baseAmbientEquator, ambientFactor);
            RenderSettings.ambientGroundColor = Scale(baseAmbientGround, ambientFactor);

            // The square root softens the setting's effect on the fog colour.
            RenderSettings.fogColor = Scale(baseFogColor, FogColorBoost * Mathf.Sqrt(factor));
            // Fog density ignores the setting.
            RenderSettings.fogDensity = baseFogDensity * FogDensityFactor;

            if (exposureOverride != null)
            {
                // The priority-100 volume overrides the scene's exposure, so the base is added
                // back. log2 gives one stop per doubling: brightness 2 adds 1, 0.5 removes 1, and
                // the 0.1 floor limits the cut to about −3.32.
                exposureOverride.postExposure.value =
                    baseExposure + ExposureBoost + Mathf.Log(Mathf.Max(0.1f, factor), 2f);
            }
        }

        /// <summary>Post-exposure of the highest-priority active global volume
        /// that overrides it, or 0 when none does.</summary>
        private static float FindBaseExposure()
        {
            float value = 0f;
            float priority = float.MinValue;
            foreach (Volume volume in Object.FindObjectsByType<Volume>(FindObjectsInactive.Exclude))
            {
                // The >= test lets a later volume of equal priority win.
                if (volume.isGlobal
                    && volume.sharedProfile != null
                    && volume.sharedProfile.TryGet(out ColorAdjustments adjust)
                    && adjust.postExposure.overrideState
                    && volume.priority >= priority)
                {
                    value = adjust.postExposure.value;
                    priority = volume.priority;
                }
            }

            return value;
        }

        private static void CreateExposureVolume()
        {
            var volumeObject = new GameObject("Runtime_BrightnessVolume");
            var volume = volumeObject.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = 100f;

            var profile = ScriptableObject.CreateInstance<VolumeProfile>();
            profile.name = "Runtime_Brightness";
            exposureOverride = profile.Add<ColorAdjustments>();
            exposureOverride.postExposure.overrideState = true;
            volume.profile = profile;
        }

        private static Color Scale(Color color, float factor)
        {
            // Alpha is kept as it is.
            return new Color(color.r * factor, color.g * factor, color.b * factor, color.a);
        }
    }
}
