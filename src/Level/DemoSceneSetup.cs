/*
 * Rebuilds a demo scene in one pass: it removes leftover root objects with fixed names, asks a
 * FacilityMapBuilder on the same GameObject to build its map, adds a guard booth counter with a
 * glass window, replaces the whole group of facility lights, and sets flat ambient light with fog
 * off. Awake also runs in edit mode and calls the rebuild, so every step is written to be rerun.
 * Booth parts are only created when missing, and the light group is emptied before it is refilled.
 * The same sequence can be started by hand from the component's context menu.
 */
using UnityEngine;

namespace Project.Level
{
    /// <summary>
    /// FacilityMapBuilder ile kurulan tesisin üzerine gişe düzenini, atmosfer
    /// aydınlatmasını ve ortam ayarlarını kurar; eski test nesnelerini temizler.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class DemoSceneSetup : MonoBehaviour
    {
        [Header("Auto Setup")]
        [SerializeField] private bool autoSetupOnStart = true;
        /// <summary>
        /// Set to true at the end of SetupDemoScene; being serialized, it shows in the Inspector
        /// and is saved with the scene.
        /// </summary>
        [SerializeField] private bool hasCompletedSetup;

        private void Awake()
        {
            // Because of [ExecuteAlways], this Awake also runs in the editor, so leaving
            // autoSetupOnStart on rebuilds the booth and lights whenever the object loads, not
            // only in Play mode.
            if (autoSetupOnStart) SetupDemoScene();
        }

        [ContextMenu("Rebuild Demo Environment & Lights")]
        public void SetupDemoScene()
        {
            // Cleanup runs before anything is built, so only objects that already existed are
            // removed; everything made below uses other names or sits under a parent.
            CleanUpLegacySceneObjects();

            FacilityMapBuilder mapBuilder = GetComponent<FacilityMapBuilder>();
            // The map step is optional: without a FacilityMapBuilder on this GameObject, the booth
            // and lights are still added at their fixed world positions.
            if (mapBuilder != null) mapBuilder.BuildMap();

            SetupBoothCounterAndWindow();
            SetupAtmosphericLights();
            SetupEnvironmentSettings();

            hasCompletedSetup = true;
            Debug.Log("<color=#55ff55>[DEMO SCENE SETUP]</color> DemoFacility mimarisi, aydınlatması ve gişe düzeni başarıyla yenilendi!");
        }

        private void CleanUpLegacySceneObjects()
        {
            // Names must match exactly, so a copy such as "Cube (4)" or a renamed light is not
            // removed.
            string[] legacyRoots = { "Plane", "Cube", "Cube (1)", "Cube (2)", "Cube (3)", "TestCube", "Containment_Cell_Wall", "Cell_Feeding_Slot", "Door_Ambush_Zone", "Ambush_Spawn_Point", "Point Light", "Point Light (1)", "Point Light (2)", "Point Light (3)", "Directional Light" };
            foreach (string name in legacyRoots)
            {
                // GameObject.Find returns one active object per name, so inactive objects are
                // skipped, and when several roots share a name only one is removed per run.
                GameObject go = GameObject.Find(name);
                // The parent check limits removal to scene roots; a child that happens to be
                // called "Cube" inside some other hierarchy is left in place.
                if (go != null && go.transform.parent == null)
                {
                    // DestroyImmediate is used because this can run in edit mode, where the
                    // deferred Destroy cannot be used.
                    DestroyImmediate(go);
                }
            }
        }

        private void SetupBoothCounterAndWindow()
        {
            // The existing root is reused by name, so reruns keep a single booth; its position is
            // reset each time, so a booth moved by hand snaps back to (-17, 0, -4).
            GameObject boothRoot = GameObject.Find("Security_Booth_Station");
            if (boothRoot == null) boothRoot = new GameObject("Security_Booth_Station");
            boothRoot.transform.position = new Vector3(-17, 0f, -4);

            // Falls back to the built-in Standard shader when the URP Lit shader cannot be found.
            Shader uShader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            Material matConcrete = new Material(uShader) { color = new Color(0.16f, 0.17f, 0.18f) };
            Material matGlass = new Material(uShader) { color = new Color(0.18f, 0.32f, 0.28f, 0.35f) };
            // The 0.35 alpha in the glass colour only has an effect after the material is switched
            // to alpha blending.
            ConfigureAlphaBlended(matGlass);
            Material matMetal = new Material(uShader) { color = new Color(0.35f, 0.38f, 0.35f) };

            // 1. Gişe Betonu ve Destek Ayakları
            if (boothRoot.transform.Find("Guard_Counter_Desk") == null)
            {
                // Only the desk's existence is checked; the two legs are created together with it,
                // so a leg deleted by hand comes back only after the desk is deleted too.
                GameObject desk = GameObject.CreatePrimitive(PrimitiveType.Cube); desk.name = "Guard_Counter_Desk";
                // With worldPositionStays false, the localPosition values below are offsets from
                // the booth root. The 0.12-thick desk centred at 0.9 rests on 0.9-high legs
                // centred at 0.45.
                desk.transform.SetParent(boothRoot.transform, false); desk.transform.localPosition = new Vector3(0, 0.9f, 0);
                desk.transform.localScale = new Vector3(3.2f, 0.12f, 1.4f); desk.GetComponent<Renderer>().material = matConcrete;

                GameObject legL = GameObject.CreatePrimitive(PrimitiveType.Cube); legL.name = "Counter_Leg_L";
                // The legs sit at x ±1.4 and are 0.35 wide, so they reach ±1.575, just inside the
                // 3.2-wide desk whose edges are at ±1.6.
                legL.transform.SetParent(boothRoot.transform, false); legL.transform.localPosition = new Vector3(-1.4f, 0.45f, 0f);
                legL.transform.localScale = new Vector3(0.35f, 0.9f, 1.2f); legL.GetComponent<Renderer>().material = matConcrete;

                GameObject legR = GameObject.CreatePrimitive(PrimitiveType.Cube); legR.name = "Counter_Leg_R";
                legR.transform.SetParent(boothRoot.transform, false); legR.transform.localPosition = new Vector3(1.4f, 0.45f, 0f);
                legR.transform.localScale = new Vector3(0.35f, 0.9f, 1.2f); legR.GetComponent<Renderer>().material = matConcrete;
            }

            // 2. Gişe Önündeki Kurşun Geçirmez Pencere ve Çerçeve
            if (boothRoot.transform.Find("Booth_Bulletproof_Glass") == null)
            {
                // All window pieces share the single check on the glass, like the desk group
                // above.
                GameObject glassBack = GameObject.CreatePrimitive(PrimitiveType.Cube); glassBack.name = "Booth_Bulletproof_Glass";
                // The glass is centred at 1.95 and is 1.9 high, so it spans 1.0 to 2.9, starting
                // just above the desk top at 0.96.
                glassBack.transform.SetParent(boothRoot.transform, false); glassBack.transform.localPosition = new Vector3(0, 1.95f, 0.10f);
                glassBack.transform.localScale = new Vector3(2.8f, 1.9f, 0.08f); glassBack.GetComponent<Renderer>().material = matGlass;

                GameObject aperture = GameObject.CreatePrimitive(PrimitiveType.Cylinder); aperture.name = "Intercom_Speaker_Aperture";
                aperture.transform.SetParent(boothRoot.transform, false); aperture.transform.localPosition = new Vector3(0, 1.35f, 0.15f);
                // A Unity cylinder's axis is its local Y. Rotating it 90 degrees about X turns the
                // 0.04-thick disc to face along Z, the same way the glass faces.
                aperture.transform.localScale = new Vector3(0.28f, 0.04f, 0.28f); aperture.transform.localRotation = Quaternion.Euler(90, 0, 0);
                aperture.GetComponent<Renderer>().material = matMetal;

                // Pencere kenarlarındaki ince metal direkler
                GameObject mullionL = GameObject.CreatePrimitive(PrimitiveType.Cube); mullionL.name = "Mullion_Left";
                // Mullions at x ±1.45 frame the 2.8-wide glass, whose edges are at ±1.4.
                mullionL.transform.SetParent(boothRoot.transform, false); mullionL.transform.localPosition = new Vector3(-1.45f, 1.95f, 0.10f);
                mullionL.transform.localScale = new Vector3(0.12f, 1.95f, 0.15f); mullionL.GetComponent<Renderer>().material = matMetal;

                GameObject mullionR = GameObject.CreatePrimitive(PrimitiveType.Cube); mullionR.name = "Mullion_Right";
                mullionR.transform.SetParent(boothRoot.transform, false); mullionR.transform.localPosition = new Vector3(1.45f, 1.95f, 0.10f);
                mullionR.transform.localScale = new Vector3(0.12f, 1.95f, 0.15f); mullionR.GetComponent<Renderer>().material = matMetal;
            }
        }

        private void SetupAtmosphericLights()
        {
            // The group is found by name and then emptied, so each rerun replaces all of its
            // lights instead of adding copies; any light placed under it by hand is deleted as
            // well.
            GameObject lightRoot = GameObject.Find("Facility_Atmospheric_Lighting");
            if (lightRoot == null) lightRoot = new GameObject("Facility_Atmospheric_Lighting");
            while (lightRoot.transform.childCount > 0) DestroyImmediate(lightRoot.transform.GetChild(0).gameObject);

            // Genel ortam dolgu ışığı — hafif mavimsi, gölgesiz
            GameObject sunGO = new GameObject("Light_Facility_Global_Fill"); sunGO.transform.SetParent(lightRoot.transform, false);
            // For a directional light only the rotation matters. Shadows are off here, as on every
            // light this method creates.
            sunGO.transform.rotation = Quaternion.Euler(55, -30f, 0);
            Light sun = sunGO.AddComponent<Light>(); sun.type = LightType.Directional; sun.color = new Color(0.92f, 0.95f, 1.0f);
            sun.intensity = 1.35f; sun.shadows = LightShadows.None;

            // Tesisin başlangıç gişe koridoru omurgası
            CreatePointLight(lightRoot.transform, "Light_Booth_Ceiling_Fluorescent", new Vector3(-17, 3.1f, -7.5f), new Color(0.85f, 0.94f, 1.0f), 18f, 5.5f);
            // The helpers take world coordinates; the booth lights near x -17 line up with the
            // booth root placed at (-17, 0, -4).
            CreatePointLight(lightRoot.transform, "Light_Booth_Terminal_Glow", new Vector3(-17.65f, 1.4f, -4.3f), new Color(0.25f, 1.0f, 0.45f), 7f, 3.5f);
            CreatePointLight(lightRoot.transform, "Light_Booth_Desk_Lamp", new Vector3(-16.0f, 1.25f, -4.6f), new Color(1.0f, 0.88f, 0.60f), 9f, 4f);
            CreatePointLight(lightRoot.transform, "Light_Inspection_Window_Aperture", new Vector3(-17, 3.1f, -1.5f), new Color(0.85f, 0.92f, 1.0f), 18f, 5.0f);
            CreatePointLight(lightRoot.transform, "Light_Inspection_Entrance", new Vector3(-17, 3.1f, 3.0f), new Color(0.82f, 0.90f, 0.98f), 16f, 4.8f);

            // Gişe koridorundan ana koridora geçiş
            CreatePointLight(lightRoot.transform, "Light_Airlock_Transit", new Vector3(-7, 3.1f, 0), new Color(0.80f, 0.88f, 0.98f), 18f, 4.8f);
            // Both transit lights use the same 3.1 ceiling height as the booth corridor lights, so
            // the corridor lighting stays at one level.
            CreatePointLight(lightRoot.transform, "Light_Booth_To_Central_Hallway", new Vector3(-5.3f, 3.1f, -8.0f), new Color(0.85f, 0.90f, 0.96f), 18f, 4.8f);

            // Ana merkez blok koridor gövdesi
            CreatePointLight(lightRoot.transform, "Light_Central_Main_Spine", new Vector3(3, 3.1f, -6.5f), new Color(0.88f, 0.92f, 0.98f), 18f, 5.0f);
            CreatePointLight(lightRoot.transform, "Light_Central_Hub_East", new Vector3(3, 3.1f, 0), new Color(0.88f, 0.92f, 0.98f), 18f, 5.0f);
            CreatePointLight(lightRoot.transform, "Light_Stairs_F1_To_F2", new Vector3(12, 3.2f, 0), new Color(0.95f, 0.90f, 0.82f), 16f, 4.5f);

            // Muhafaza bölümü: kırmızı alarm ve amber geçit ışıkları
            CreatePointLight(lightRoot.transform, "Light_Containment_Hub_RedAlert", new Vector3(38, 7.5f, 0), new Color(1.0f, 0.35f, 0.30f), 30f, 6.0f);
            CreatePointLight(lightRoot.transform, "Light_Containment_Gate_Lock1", new Vector3(36f, 7.2f, 0), new Color(1.0f, 0.70f, 0.30f), 18f, 5.0f);
            CreatePointLight(lightRoot.transform, "Light_Containment_Catwalk", new Vector3(21f, 7.2f, 0), new Color(1.0f, 0.65f, 0.35f), 20f, 4.8f);

            // Hücrelerin üzerinden aşağı bakan kırmızı spot ışıkları
            float[] cageX = { 30f, 38f, 46f };
            // Each of the three x positions gets one north spot at z 5.5 and one south spot at z
            // -5.5, which gives six spots numbered 1 to 3 on each side.
            for (int i = 0; i < 3; i++)
            {
                // Vector3.down becomes the spot's forward direction, so each 75-degree cone shines
                // straight down from a height of 7.8.
                CreateSpotLight(lightRoot.transform, $"Spot_Cell_North_{i + 1}", new Vector3(cageX[i], 7.8f, 5.5f), Vector3.down, new Color(1.0f, 0.4f, 0.35f), 14f, 75f, 5f);
                CreateSpotLight(lightRoot.transform, $"Spot_Cell_South_{i + 1}", new Vector3(cageX[i], 7.8f, -5.5f), Vector3.down, new Color(1.0f, 0.4f, 0.35f), 14f, 75f, 5f);
            }

            // Spiral yeraltı şaftı ve bodrum koridoru
            CreatePointLight(lightRoot.transform, "Light_Spiral_Shaft_Mid", new Vector3(3f, -2.2f, -16), new Color(0.82f, 0.88f, 0.95f), 20f, 5.0f);
            CreatePointLight(lightRoot.transform, "Light_Basement_Corridor_1", new Vector3(3f, -1.8f, -23.0f), new Color(0.78f, 0.84f, 0.82f), 18f, 4.8f);
            CreatePointLight(lightRoot.transform, "Light_Basement_To_Gen_Turn", new Vector3(3f, -1.8f, -14f), new Color(0.80f, 0.85f, 0.80f), 16f, 4.5f);

            // Jeneratör odası
            CreatePointLight(lightRoot.transform, "Light_Corridor_To_Generator", new Vector3(7.5f, -1.8f, -12f), new Color(0.82f, 0.88f, 0.75f), 18f, 4.8f);
            CreatePointLight(lightRoot.transform, "Light_Generator_Room_Main", new Vector3(18f, -1.5f, -12.0f), new Color(0.85f, 0.94f, 0.50f), 24f, 6.0f);
            CreatePointLight(lightRoot.transform, "Light_Generator_Units_Amber", new Vector3(22f, -1.8f, -12.0f), new Color(1.0f, 0.78f, 0.35f), 18f, 5.5f);

            // Yiyecek Deposu — soğuk, mavimsi depo ışığı
            CreatePointLight(lightRoot.transform, "Light_Food_Storage_Cold", new Vector3(3.0f, -1.5f, -34.0f), new Color(0.78f, 0.90f, 1.0f), 24f, 5.8f);
            CreatePointLight(lightRoot.transform, "Light_Food_Storage_Racks", new Vector3(3.0f, -2.0f, -36.0f), new Color(0.72f, 0.84f, 0.98f), 16f, 4.5f);
        }

        private void SetupEnvironmentSettings()
        {
            // Flat mode lights every surface with the single ambient colour below instead of a sky
            // gradient.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.44f, 0.47f, 0.52f);
            RenderSettings.ambientIntensity = 1.0f;
            RenderSettings.fog = false;
        }

        private static GameObject CreatePointLight(Transform parent, string name, Vector3 pos, Color color, float range, float intensity)
        {
            // SetParent keeps no world pose, and the position is then set in world space, so pos
            // is a world position whatever the parent's transform is.
            GameObject go = new GameObject(name); go.transform.SetParent(parent, false); go.transform.position = pos;
            Light light = go.AddComponent<Light>(); light.type = LightType.Point; light.color = color;
            light.range = range; light.intensity = intensity; light.shadows = LightShadows.None;
            return go;
        }

        private static GameObject CreateSpotLight(Transform parent, string name, Vector3 pos, Vector3 forward, Color color, float range, float spotAngle, float intensity)
        {
            // A spot light shines along its forward axis, so LookRotation(forward) aims the cone
            // in the given direction; the position is in world space, as in CreatePointLight.
            GameObject go = new GameObject(name); go.transform.SetParent(parent, false); go.transform.position = pos; go.transform.rotation = Quaternion.LookRotation(forward);
            Light light = go.AddComponent<Light>(); light.type = LightType.Spot; light.color = color;
            light.range = range; light.spotAngle = spotAngle; light.intensity = intensity; light.shadows = LightShadows.None;
            return go;
        }

        // Switches a URP Lit or Standard material to alpha-blended rendering so its colour alpha is used.
        private static void ConfigureAlphaBlended(Material material)
        {
            // Both the URP Lit property _Surface and the Standard shader's _Mode are set, so the
            // material can become transparent with whichever shader was found.
            material.SetFloat("_Surface", 1f);
            material.SetFloat("_Mode", 2f);
            material.SetOverrideTag("RenderType", "Transparent");
            // With SrcAlpha and OneMinusSrcAlpha, a pixel of the 0.35-alpha glass shows 35% glass
            // colour and 65% of whatever lies behind it.
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Depth writes are off, so geometry behind the glass is still drawn and blends through
            // it.
            material.SetInt("_ZWrite", 0);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.EnableKeyword("_ALPHABLEND_ON");
            // The Transparent queue draws this material after opaque geometry, so there is already
            // something behind it to blend with.
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }
    }
}
