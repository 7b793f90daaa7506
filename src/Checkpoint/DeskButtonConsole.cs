/*
 * Builds a sloped console on the desk around every CheckpointButton and DoorControlButton found in
 * the scene. Build first gathers one Entry per button. It then measures the row's bounds and
 * lowest collider bottom to place a root object. Finally it generates a wedge housing, a faceplate
 * and, for each button, a bezel, a new button cylinder, a label plate with world-space text and a
 * status lamp. The original button objects keep their colliders and components, so interaction
 * still goes through them; only their renderer is hidden and they are moved onto the new cylinder.
 * Every primitive built here loses its collider, so it never blocks hits on those original
 * buttons.
 */
using System;
using System.Collections.Generic;
using Project.Interaction;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Checkpoint
{
    /// <summary>
    /// Sahnedeki PASS/DENY ve KAPI butonlarını masada eğimli, küçük bir konsol kasasına yerleştirir.
    /// Mevcut etkileşim bileşenleri ve collider'lar korunur; yalnızca eski buton görseli gizlenir,
    /// yerine konsol düğmesi, etiket plakası ve durum lambası kurulur.
    /// </summary>
    public static class DeskButtonConsole
    {
        /// <summary>
        /// Per-button data gathered before any geometry exists. LampOn and LampAttention are handed
        /// to the lamp's Configure, and LampAttention stays null for PASS/DENY entries. Assign
        /// writes the created DeskButtonVisual back onto the source button component.
        /// </summary>
        private struct Entry
        {
            public Transform Button;
            public Color Color;
            public string Title, Subtitle;
            public Func<bool> LampOn;
            public Func<bool> LampAttention;
            public Action<DeskButtonVisual> Assign;
        }

        /// <summary>
        /// Sizes in metres in the root's local space. The housing spans local z from +Depth/2
        /// (front edge, FrontHeight tall) to -Depth/2 (back edge, BackHeight tall). The three Z
        /// values place the button, plate and lamp rows from the low front toward the high back.
        /// </summary>
        private const float Depth = 0.18f;
        private const float FrontHeight = 0.035f;
        private const float BackHeight = 0.085f;
        private const float EndMargin = 0.085f;
        private const float ButtonZ = 0.03f;
        private const float PlateZ = -0.035f;
        private const float LampZ = -0.072f;

        private static readonly Color BodyColor = new(0.33f, 0.35f, 0.31f);
        private static readonly Color FaceplateColor = new(0.08f, 0.09f, 0.09f);
        private static readonly Color BezelColor = new(0.55f, 0.56f, 0.58f);
        private static readonly Color PlateColor = new(0.86f, 0.83f, 0.72f);
        private static readonly Color InkColor = new(0.07f, 0.07f, 0.07f);

        public static void Build()
        {
            var entries = new List<Entry>();
            foreach (var button in UnityEngine.Object.FindObjectsByType<CheckpointButton>(FindObjectsSortMode.None))
            {
                // The lambdas close over this local, and the Unity null check inside LampOn covers
                // the button being destroyed later.
                var captured = button;
                bool allow = button.DecisionType == CheckpointDecisionType.Allow;
                entries.Add(new Entry
                {
                    Button = button.transform,
                    Color = button.ButtonColor,
                    Title = allow ? "PASS" : "DENY",
                    Subtitle = allow ? "APPROVE ENTRY" : "SEND AWAY",
                    LampOn = () => captured != null && captured.CanInteract,
                    Assign = visual => captured.Visual = visual
                });
            }
            foreach (var button in UnityEngine.Object.FindObjectsByType<DoorControlButton>(FindObjectsSortMode.None))
            {
                var captured = button;
                entries.Add(new Entry
                {
                    Button = button.transform,
                    Color = button.ButtonColor,
                    Title = "DOOR",
                    Subtitle = "OPEN / CLOSE",
                    LampOn = () => captured != null
                                   && captured.TargetDoor != null
                                   && captured.TargetDoor.IsOpen,
                    // Kapıyı bekleyen NPC varsa kapı lambası sönük kalmasın.
                    LampAttention = () => CheckpointManager.Instance != null
                                          && CheckpointManager.Instance.IsNPCWaitingForDoor,
                    Assign = visual => captured.Visual = visual
                });
            }
            // With no buttons there is nothing to place, and entries[0] below would throw.
            if (entries.Count == 0)
            {
                return;
            }

            // Satırın çevresini doğrudan sahnedeki gerçek düğmelerden okuyoruz; sabit bir
            // yerleşim tahmini kullanmıyoruz.
            var bounds = new Bounds(entries[0].Button.position, Vector3.zero);
            // Ends as the lowest collider bottom among all buttons, or the pivot height for a
            // button without a collider, and becomes the console's base height.
            float deskTopY = float.MaxValue;
            foreach (var entry in entries)
            {
                bounds.Encapsulate(entry.Button.position);
                var collider = entry.Button.GetComponent<Collider>();
                deskTopY = Mathf.Min(deskTopY, collider != null
                    ? collider.bounds.min.y
                    : entry.Button.position.y);
            }

            // The row runs along whichever horizontal axis the buttons spread over more. Example:
            // a spread of 0.4 m in z and 0.02 m in x gives alongX. The root's forward (local +z)
            // then points along +x, its local x runs along the world z axis, and length is 0.4 +
            // 0.17 = 0.57 m.
            bool alongX = bounds.size.z >= bounds.size.x;
            Vector3 across = alongX ? Vector3.right : Vector3.back;
            float length = (alongX ? bounds.size.z : bounds.size.x) + 0.17f;
            var root = new GameObject("Desk_ButtonConsole");
            root.transform.SetPositionAndRotation(
                new Vector3(bounds.center.x, deskTopY, bounds.center.z),
                Quaternion.LookRotation(across, Vector3.up));
            Transform parent = root.transform;

            // Falls back to the built-in Standard shader when URP Lit is not found; lamps use URP
            // Unlit or, failing that, the same lit shader.
            var shader = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
            var unlit = Shader.Find("Universal Render Pipeline/Unlit") ?? shader;

            // Arkası önünden yüksek, kama biçimli tek bir mesh konsol kasasını oluşturur.
            var housing = new GameObject("Housing");
            housing.transform.SetParent(parent, false);
            housing.AddComponent<MeshFilter>().sharedMesh =
                CreateWedgeMesh(length, Depth, FrontHeight, BackHeight);
            housing.AddComponent<MeshRenderer>().sharedMaterial =
                NewMaterial(shader, BodyColor, 0.25f);

            // Rise per metre of depth: (0.085 - 0.035) / 0.18 ≈ 0.278. OnSlope returns the world
            // point on the housing's top face for row offset dx and local z. At ButtonZ the height
            // is 0.035 + (0.09 - 0.03) * 0.278 ≈ 0.052 m.
            float slope = (BackHeight - FrontHeight) / Depth;
            Vector3 OnSlope(float dx, float zTarget)
            {
                return parent.TransformPoint(new Vector3(dx,
                    FrontHeight + (Depth * 0.5f - zTarget) * slope, zTarget));
            }

            // The top face rises toward -z, so its normal tilts toward +z. localBack lies in that
            // face, pointing up the slope, and is perpendicular to the normal because
            // (0,1,s)·(0,s,-1) = 0.
            Vector3 localNormal = new Vector3(0f, 1f, slope).normalized;
            Vector3 localBack = new Vector3(0f, slope, -1f).normalized;
            // Turns a primitive's local up axis (cylinder axis, thin box side) onto the slope
            // normal so parts lie flush on the face.
            var surfaceRotation = parent.rotation
                                  * Quaternion.FromToRotation(Vector3.up, localNormal);
            Vector3 worldNormal = parent.TransformDirection(localNormal);
            Vector3 worldBack = parent.TransformDirection(localBack);
            // Slanted length of the top face: 0.18 / cos(atan(0.278)) ≈ 0.187 m, which is the same
            // as sqrt(0.18² + 0.05²).
            float surfaceDepth = Depth / Mathf.Cos(Mathf.Atan(slope));

            // Inset 1 cm per side and lifted 1 mm along the normal so it does not sit coplanar
            // with the housing's top face.
            Box(parent, "Faceplate",
                OnSlope(0f, 0f) + worldNormal * 0.001f, surfaceRotation,
                new Vector3(length - 0.02f, 0.002f, surfaceDepth - 0.02f),
                NewMaterial(shader, FaceplateColor, 0.4f));

            // Bezel and plate materials are shared by all entries; each button cylinder gets its
            // own material for its colour.
            var bezelMaterial = NewMaterial(shader, BezelColor, 0.7f);
            var plateMaterial = NewMaterial(shader, PlateColor, 0.15f);
            foreach (var entry in entries)
            {
                // Only the button's position along the row is kept. Its height and depth are
                // discarded, so every button's parts snap onto the fixed rows on the slope.
                float dx = parent.InverseTransformPoint(entry.Button.position).x;
                Vector3 top = OnSlope(dx, ButtonZ);
                Cylinder(parent, "Bezel_" + entry.Title, top + worldNormal * 0.004f,
                    surfaceRotation, new Vector3(0.07f, 0.004f, 0.07f), bezelMaterial);
                var visualTransform = Cylinder(parent, "Button_" + entry.Title,
                    top + worldNormal * 0.017f, surfaceRotation,
                    new Vector3(0.05f, 0.009f, 0.05f),
                    NewMaterial(shader, entry.Color, 0.65f));
                // Stores the new visual on the CheckpointButton or DoorControlButton through the
                // closure built above.
                entry.Assign(visualTransform.gameObject
                    .AddComponent<DeskButtonVisual>());

                var oldRenderer = entry.Button.GetComponent<Renderer>();
                if (oldRenderer != null)
                {
                    oldRenderer.enabled = false;
                }
                // Mevcut düğmenin collider'ı ve CheckpointButton/DoorControlButton bileşeni kalır;
                // yalnızca konumu yeni düğme görselinin konumuna taşınır.
                entry.Button.position = visualTransform.position;

                // The plate sits 2.5 mm above the face, and the label a further 2.2 mm above the
                // plate, so the layers do not overlap.
                Vector3 plateCenter = OnSlope(dx, PlateZ) + worldNormal * 0.0025f;
                Box(parent, "Plate_" + entry.Title, plateCenter, surfaceRotation,
                    new Vector3(0.11f, 0.002f, 0.042f), plateMaterial);
                AddLabel(parent, entry.Title, entry.Subtitle,
                    plateCenter + worldNormal * 0.0022f, worldNormal, worldBack);

                // Created with no material so the primitive keeps its default, then given its own
                // unlit material. The lamp colour is the button colour moved 15% toward white.
                var lamp = Cylinder(parent, "Lamp_" + entry.Title,
                    OnSlope(dx, LampZ) + worldNormal * 0.003f, surfaceRotation,
                    new Vector3(0.016f, 0.003f, 0.016f), null);
                var lampMaterial = new Material(unlit);
                lamp.GetComponent<Renderer>().sharedMaterial = lampMaterial;
                lamp.gameObject.AddComponent<DeskConsoleLamp>().Configure(
                    lampMaterial,
                    Color.Lerp(entry.Color, Color.white, 0.15f),
                    entry.LampOn, entry.LampAttention);
            }
        }

        /// <summary>
        /// Writes colour under both _BaseColor (URP) and _Color (built-in), whichever the shader
        /// has, so either shader chosen in Build gets tinted.
        /// </summary>
        private static Material NewMaterial(Shader shader, Color color, float smoothness)
        {
            var material = new Material(shader);
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
            if (material.HasProperty("_Color")) material.SetColor("_Color", color);
            if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", smoothness);
            return material;
        }

        private static Transform Box(Transform parent, string name, Vector3 position,
            Quaternion rotation, Vector3 size, Material material)
        {
            return Primitive(PrimitiveType.Cube, parent, name, position, rotation, size,
                material);
        }

        private static Transform Cylinder(Transform parent, string name, Vector3 position,
            Quaternion rotation, Vector3 scale, Material material)
        {
            return Primitive(PrimitiveType.Cylinder, parent, name, position, rotation, scale,
                material);
        }

        /// <summary>
        /// Removes the collider CreatePrimitive adds. SetParent keeps world pose, then the world
        /// position and rotation are set directly. localScale is relative to the root, which keeps
        /// unit scale. Shadows are turned off.
        /// </summary>
        private static Transform Primitive(PrimitiveType type, Transform parent, string name,
            Vector3 position, Quaternion rotation, Vector3 scale, Material material)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(parent, true);
            go.transform.SetPositionAndRotation(position, rotation);
            go.transform.localScale = scale;
            var renderer = go.GetComponent<Renderer>();
            if (material != null)
            {
                renderer.sharedMaterial = material;
            }
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return go.transform;
        }

        /// <summary>
        /// A world-space canvas of 220×84 units at scale 0.0005 measures 0.11 × 0.042 m, the same
        /// as the plate.
        /// </summary>
        private static void AddLabel(Transform parent, string title, string subtitle,
            Vector3 position, Vector3 normal, Vector3 back)
        {
            var canvasObject = new GameObject("Label_" + title, typeof(RectTransform));
            canvasObject.transform.SetParent(parent, false);
            canvasObject.transform.position = position;
            // The canvas forward points into the surface, so its readable side faces out along the
            // normal, and text up runs toward the console's back.
            canvasObject.transform.rotation = Quaternion.LookRotation(-normal, back);
            canvasObject.transform.localScale = Vector3.one * 0.0005f;
            var canvas = canvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvasObject.GetComponent<RectTransform>().sizeDelta = new Vector2(220f, 84f);

            var textObject = new GameObject("Text", typeof(RectTransform));
            textObject.transform.SetParent(canvasObject.transform, false);
            var text = textObject.AddComponent<Text>();
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            text.supportRichText = true;
            // Rich-text sizes make the title a large bold line above a smaller subtitle line;
            // overflow modes keep either line from wrapping or clipping.
            text.text = "<size=46><b>" + title + "</b></size>\n<size=19>" + subtitle + "</size>";
            text.alignment = TextAnchor.MiddleCenter;
            text.lineSpacing = 0.8f;
            text.color = InkColor;
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            var rect = text.rectTransform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Eight corners with the base at y = 0, low front at +z and high back at -z. Five quads
        /// (top, front, back, two ends) leave the bottom open. Each face gets its own four vertices
        /// so its normal stays flat.
        /// </summary>
        private static Mesh CreateWedgeMesh(float length, float depth, float frontHeight,
            float backHeight)
        {
            float x = length * 0.5f;
            float z = depth * 0.5f;
            var p0 = new Vector3(-x, 0f, z);
            var p1 = new Vector3(x, 0f, z);
            var p2 = new Vector3(-x, 0f, -z);
            var p3 = new Vector3(x, 0f, -z);
            var p4 = new Vector3(-x, frontHeight, z);
            var p5 = new Vector3(x, frontHeight, z);
            var p6 = new Vector3(-x, backHeight, -z);
            var p7 = new Vector3(x, backHeight, -z);

            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            // (p7-p6)×(p4-p6) works out to (0, -depth, -(back-front)) times length. That is
            // flipped to point upward, giving the same direction as (0, 1, slope) used in Build.
            var topNormal = Vector3.Cross(p7 - p6, p4 - p6).normalized;
            if (topNormal.y < 0f) topNormal = -topNormal;

            AddQuad(vertices, normals, triangles, p4, p5, p7, p6, topNormal);
            AddQuad(vertices, normals, triangles, p0, p1, p5, p4, Vector3.forward);
            AddQuad(vertices, normals, triangles, p2, p3, p7, p6, Vector3.back);
            AddQuad(vertices, normals, triangles, p0, p4, p6, p2, Vector3.left);
            AddQuad(vertices, normals, triangles, p1, p5, p7, p3, Vector3.right);

            var mesh = new Mesh { name = "ConsoleWedge" };
            mesh.SetVertices(vertices);
            mesh.SetNormals(normals);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Appends four vertices sharing one normal and picks the triangle order. Whether
        /// (b-a)×(c-a) points along the given normal decides it, so every face winds the same way
        /// relative to its normal whatever corner order it was passed.
        /// </summary>
        private static void AddQuad(List<Vector3> vertices, List<Vector3> normals,
            List<int> triangles, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal)
        {
            int start = vertices.Count;
            vertices.Add(a);
            vertices.Add(b);
            vertices.Add(c);
            vertices.Add(d);
            for (int i = 0; i < 4; i++) normals.Add(normal);

            if (Vector3.Dot(Vector3.Cross(b - a, c - a), normal) > 0f)
            {
                triangles.AddRange(new[] { start, start + 1, start + 2,
                                           start, start + 2, start + 3 });
            }
            else
            {
                triangles.AddRange(new[] { start, start + 2, start + 1,
                                           start, start + 3, start + 2 });
            }
        }
    }
}
