/*
 * Generates a three-level facility from Unity cube and cylinder primitives under this component: a
 * ground level at y 0, a containment level at y 4.5 and a basement at y -4.5, joined by a straight
 * and a spiral staircase. BuildMap clears stray scene roots and old children, moves the builder to
 * buildOrigin, creates shared materials, then runs the level builders in order. Those give rooms,
 * corridors and doors as centres and sizes in builder-local space. CreateRoomVolume,
 * CreateCorridor and CreateDoorway turn them into pieces through CreateBox and CreateCylinder,
 * which place everything with this transform's TransformPoint, so the materials and the builder
 * position must be set first.
 */
using UnityEngine;

namespace Project.Level
{
    /// <summary>
    /// FacilityMapBuilder: Mevcut referans tasarım kroki/harita semalarımıza tam uyumlu, 
    /// sağlam, %100 doğru X/Y/Z koordinatlarıyla hesaplanmış ayrıştırılmış duvar panelleri (prefab-style) 
    /// yaratan otomatik mimari haritalandırma botu!
    /// </summary>
    [ExecuteAlways]
    public class FacilityMapBuilder : MonoBehaviour
    {
        /// <summary>
        /// buildOrigin is written to this transform at the start of each BuildMap, and every
        /// generated piece is placed relative to it, so changing it moves the whole map on the next
        /// rebuild.
        /// </summary>
        [Header("Build Settings")]
        [Tooltip("Offset position where the new architectural map will be built in the scene.")]
        [SerializeField] private Vector3 buildOrigin = Vector3.zero;

        /// <summary>
        /// Because of ExecuteAlways, Awake also runs in the editor, for example when the scene is
        /// opened. With this flag on, the map is torn down and rebuilt then as well, not only on
        /// entering Play mode.
        /// </summary>
        [Tooltip("Force rebuild architectural map when entering Play mode to ensure latest geometry and materials.")]
        [SerializeField] private bool rebuildOnAwake = true;

        /// <summary>
        /// Start builds only when the builder has no direct children. With rebuildOnAwake also on,
        /// Awake has already created the four level roots, so Start does nothing.
        /// </summary>
        [Tooltip("Automatically build on Start if no children exist.")]
        [SerializeField] private bool autoBuildOnStart = true;

        /// <summary>
        /// Only gates signs created with isDoorSign false; door signs are built regardless of this
        /// flag.
        /// </summary>
        [Tooltip("Show 3D placards in the center of rooms (disable for clean gameplay view).")]
        [SerializeField] private bool showRoomCenterLabels = false;

        /// <summary>
        /// Colours are read only when InitializeMaterials runs inside BuildMap, so edits to them
        /// show after the next rebuild.
        /// </summary>
        [Header("Material Colors (Retro-Horror Industrial)")]
        [SerializeField] private Color floorColor = new Color(0.52f, 0.54f, 0.53f); // Steel grey
        [SerializeField] private Color wallColor = new Color(0.68f, 0.70f, 0.69f); // Pale industrial wall
        [SerializeField] private Color ceilingColor = new Color(0.48f, 0.50f, 0.50f); // Dark ceiling
        [SerializeField] private Color metalBarColor = new Color(0.40f, 0.42f, 0.40f); // Heavy steel
        [SerializeField] private Color cellColor = new Color(0.35f, 0.37f, 0.37f); // Containment cell floors
        [SerializeField] private Color doorColor = new Color(0.55f, 0.25f, 0.20f); // Heavy blast door orange/red
        [SerializeField] private Color lockedDoorColor = new Color(0.70f, 0.20f, 0.20f); // Locked red access
        [SerializeField] private Color generatorColor = new Color(0.35f, 0.48f, 0.38f); // Machinery green

        /// <summary>
        /// Material instances are recreated on every BuildMap and shared by all pieces of one kind.
        /// They are null until InitializeMaterials runs, and CreateBox leaves the primitive's
        /// default material in place when handed null.
        /// </summary>
        private Material floorMat;
        private Material wallMat;
        private Material metalMat;
        private Material doorMat;
        private Material lockedDoorMat;
        private Material genMat;

        /// <summary>
        /// Setting this only stores the value; nothing is rebuilt until BuildMap is called again.
        /// </summary>
        public Vector3 BuildOrigin { get => buildOrigin; set => buildOrigin = value; }

        private void Awake()
        {
            if (rebuildOnAwake)
            {
                BuildMap();
            }
        }

        private void Start()
        {
            if (autoBuildOnStart && transform.childCount == 0)
            {
                BuildMap();
            }
        }

        [ContextMenu("Rebuild Facility Map")]
        public void BuildMap()
        {
            // Runs first and only touches scene roots with listed names, so it never removes this
            // builder's own children; those are handled by the loop below.
            CleanUpLegacySceneObjects();

            // Temizlik
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                // Counts down from the last index because DestroyImmediate detaches the child at
                // once and shifts the later indices. DestroyImmediate is used since the builder
                // also runs outside Play mode, where Destroy is not allowed.
                DestroyImmediate(transform.GetChild(i).gameObject);
            }

            // Must happen before anything is created, because every piece is placed through
            // transform.TransformPoint. With buildOrigin (10,0,0) and an unrotated, unscaled
            // builder, a floor centred at local (-17,0,-8) lands at world (-7,0,-8).
            transform.position = buildOrigin;
            // Fresh material instances have to exist before the level builders run, since those
            // read the material fields when they pass them to CreateBox.
            InitializeMaterials();

            // Each level root is parented without keeping its world pose, so it sits at the
            // builder's origin; the numeric prefixes match the build order.
            GameObject floor1Root = new GameObject("01_Floor_1_Ground_Level");
            floor1Root.transform.SetParent(transform, false);
            BuildFloor1(floor1Root.transform);

            GameObject floor2Root = new GameObject("02_Floor_2_Skinwalker_Containment");
            floor2Root.transform.SetParent(transform, false);
            BuildFloor2(floor2Root.transform);

            GameObject basementRoot = new GameObject("03_Floor_Minus1_Basement_Utility");
            basementRoot.transform.SetParent(transform, false);
            BuildFloorMinus1(basementRoot.transform);

            GameObject connectorsRoot = new GameObject("04_Stairs_And_Vertical_Connectors");
            connectorsRoot.transform.SetParent(transform, false);
            BuildConnectors(connectorsRoot.transform);

            // Logs the origin used; the colour tag is rich text for the Unity console.
            Debug.Log($"<color=#55ff55>[FACILITY MAP BUILDER]</color> Çizimdeki mimari plana uygun harita '{name}' altında Vector3({buildOrigin.x}, {buildOrigin.y}, {buildOrigin.z}) konumunda eksiksiz oluşturuldu!");
        }

        private void InitializeMaterials()
        {
            // Prefers the Universal Render Pipeline Lit shader and falls back to the built-in
            // Standard shader when Find returns null, as in a project without URP.
            Shader shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            // One material per role. Pieces share these instances, so changing one of them
            // recolours every piece that uses it.
            floorMat = CreateColoredMaterial(shader, floorColor);
            wallMat = CreateColoredMaterial(shader, wallColor);
            metalMat = CreateColoredMaterial(shader, metalBarColor);
            doorMat = CreateColoredMaterial(shader, doorColor);
            lockedDoorMat = CreateColoredMaterial(shader, lockedDoorColor);
            genMat = CreateColoredMaterial(shader, generatorColor);
        }

        private Material CreateColoredMaterial(Shader shader, Color color)
        {
            // The main colour is set by the object initializer; the smoothness of 0.15 gives a
            // rough, matte-looking surface.
            Material mat = new Material(shader) { color = color };
            mat.SetFloat("_Smoothness", 0.15f);
            return mat;
        }

        /// <summary>
        /// In this plan +Z is north and +X is east. Room_Inspection, centred at (-17,0,0) and 10 by
        /// 8, spans x -22..-12 and z -4..4. Its east edge x=-12 is the lab's west edge, and its
        /// south edge z=-4 is the control room's north edge. Doors are placed exactly on such
        /// edges: Door_Airlock_East sits at x=-2, the lab's east edge (-7 + 10/2).
        /// </summary>
        private void BuildFloor1(Transform parent)
        {
            // TAM 1:1 CIZIMDEKI REFERANS PLAN KROKILERI:
            // KAT 1 ROOT GEOMETRISI:
            // Sol Alt Giris: Oda 2 (Inspection) z=0
            // Orta Üst: Oda 1 (Kontrol) z=-8
            // Sol Üst Cikis: Chamfer wall (NW), x=-20.5
            // x=-17: Koridor_Inspection_Entrance (z=6.5) (South Gateway)
            // x=-2: Door_Airlock_East (z=0) (West Gateway)
            // X=0 Semalari Uzanisi:
            // North -> Locked_Door_3 (Locked 3)
            // X=3 Ana Omurga (Spine)
            // X=8 Kat 2 merdiven girişi

            const float floorY = 0.0f;
            // ceilingY is both the wall height and the ceiling slab offset passed to every room
            // and corridor on this level.
            const float ceilingY = 3.5f;

            // 1. Kontrol Odası ve Gözetleme Penceresi (North Zone)
            CreateRoomVolume(parent, "Room_ControlAndSurveillance", new Vector3(-17.0f, floorY, -8.0f), new Vector3(10.0f, 0.2f, 8.0f), ceilingY,
                openNorth: true, openEast: true, openSouth: false, openWest: false);

            // Its top is 3.15 + 0.35 = 3.5, flush with the ceiling. It lies on the z=-4 edge
            // between the control room (to the south) and the inspection room (to the north),
            // covering x -14.4..-12.6.
            CreateBox(parent, "Booth_Side_Passage_Lintel", new Vector3(-13.5f, floorY + ceilingY - 0.35f, -4.0f), new Vector3(1.8f, 0.7f, 0.35f), Quaternion.identity, wallMat);


            // 2. Denetim Merkezi Odası (Inspection Room - Sol Alt Centralhub)
            CreateRoomVolume(parent, "Room_Inspection", new Vector3(-17.0f, floorY, 0.0f), new Vector3(10.0f, 0.2f, 8.0f), ceilingY,
                openNorth: true, openEast: true, openSouth: true, openWest: false);

            // Oda 2 - Oda 1 Arasi NW Chamfer Spackle Köşe panelleri!
            CreateBox(parent, "Chamfer_Wall_NW", new Vector3(-20.5f, floorY + ceilingY * 0.5f, 2.5f), new Vector3(3.2f, ceilingY, 0.35f), Quaternion.Euler(0, 45f, 0), wallMat);


            // 3. Giris Kapisindan Sonra Ara Koridor (Street to Entry)
            CreateCorridor(parent, "Corridor_Inspection_Entrance", new Vector3(-17.0f, floorY, 6.5f), new Vector3(3.4f, 0.2f, 5.0f), ceilingY, 
                true, false, true, true);

            // 4. Airlock Lab Odası (Room 1 - South Zone)
            CreateRoomVolume(parent, "Room_Scientist_Lab_Airlock", new Vector3(-7.0f, floorY, 0.0f), new Vector3(10.0f, 0.2f, 8.0f), ceilingY,
                openNorth: false, openEast: true, openSouth: false, openWest: true);

            // Airlock Giriş Kapısı (Door-1 Airlock Door)
            CreateDoorway(parent, "Door_Airlock_East", new Vector3(-2.0f, floorY, 0.0f), Vector3.forward, doorMat, "[1] AIRLOCK DOOR");


            // 5. Ana Hub Koridoru (Central Hub Corridor)
            CreateCorridor(parent, "Corridor_Booth_To_Central", new Vector3(-5.3f, floorY, -8.0f), new Vector3(13.4f, 0.2f, 3.2f), ceilingY, 
                true, true, false, false);


            // 6. Sol Girisin Uzanisindaki Kilitli Kapı Bölgesi (Locked 3)
            CreateRoomVolume(parent, "Room_Locked_3", new Vector3(-3.0f, floorY, -4.8f), new Vector3(6.0f, 0.2f, 6.4f), ceilingY,
                openNorth: false, openEast: true, openSouth: false, openWest: false);

            // Room_Locked_3 spans x -6..0, so the door sits on its east edge (-3 + 6/2 = 0). Only
            // that side is built as a doorway wall, so this is the room's only way in.
            CreateDoorway(parent, "Locked_Door_3", new Vector3(0.0f, floorY, -4.8f), Vector3.forward, lockedDoorMat, "[LOCK 3] ARCHIVE");


            // 7. Hub Koridoru -> Orta Spine Tünelini Birleştiren Geçirgen Tünel
            CreateCorridor(parent, "Corridor_Hub_F1", new Vector3(3.0f, floorY, 0.0f), new Vector3(10.0f, 0.2f, 3.4f), ceilingY, 
                true, false, false, false);
            // Corridor_Hub_F1 (x -2..8, z -1.7..1.7) gets only a north wall. This piece closes its
            // south side from x 4.6 to 8.0, east of the spine, whose east wall runs at x=4.6. The
            // corridor's east end at x=8 is where the straight stair starts, and its 3.4 width
            // matches the stair width.
            CreateBox(parent, "Corridor_Hub_F1_SouthWall_Piece", new Vector3(6.3f, floorY + ceilingY * 0.5f, -1.7f), new Vector3(3.4f, ceilingY, 0.35f), Quaternion.identity, wallMat);


            // 8. Ana Spine - Diyafram Kolon Geçitli Omurga
            CreateCorridor(parent, "Corridor_Main_Spine", new Vector3(3.0f, floorY, -7.35f), new Vector3(3.2f, 0.2f, 11.3f), ceilingY, 
                false, false, true, false);

            // Spine Omurga Boşaltılmış West Koridor Duvarları
            CreateBox(parent, "Spine_WestWall_Top", new Vector3(1.4f, floorY + ceilingY * 0.5f, -1.75f), new Vector3(0.35f, ceilingY, 0.35f), Quaternion.identity, wallMat);
            // The spine (x 1.4..4.6, z -13..-1.7) is built with only an east wall. These two
            // pieces give it a partial west wall at x=1.4: a post near its north end and a
            // 3.4-long section over z -13..-9.6. That leaves z -9.6..about -1.9 open, where the
            // booth corridor (z -9.6..-6.4) arrives from the west.
            CreateBox(parent, "Spine_WestWall_Bottom", new Vector3(1.4f, floorY + ceilingY * 0.5f, -11.3f), new Vector3(0.35f, ceilingY, 3.4f), Quaternion.identity, wallMat);
        }

        /// <summary>
        /// Builds the upper level on a floor at y 4.5 with 3.6-high walls, so its ceilings are at
        /// 8.1. A 10-long approach corridor (x 16..26) runs from the straight stair's top at x=16
        /// into a 24-by-5 hub (x 26..50). The hub is flanked by two 6-deep rows of cells (z
        /// 2.5..8.5 north, -8.5..-2.5 south), each split into three 8-wide cells centred at x 30,
        /// 38 and 46.
        /// </summary>
        private void BuildFloor2(Transform parent)
        {
            float floorY = 4.5f;
            float ceilY = 3.6f;

            // KAT 2 ÇİZİMDEKİ GRİ/MAVİ PLANA HARMONİZE EDİLMİŞ HAP FORMUNDA:
            // Sol Üst Giriş: Bridge_Junction (East/West)
            // Sağ Merkez Odası: Containment Hub (East) x=38
            // Kuzey Cells: NORTH CELLS x=30, 38, 46 (Outer)
            // Güney Cells: SOUTH CELLS x=30, 38, 46 (Outer)

            // 1. Approach Koridoru:
            // x=16->26
            CreateCorridor(parent, "Bridge_Floor2_Approach", new Vector3(21f, floorY, 0f), new Vector3(10f, 0.2f, 3.4f), ceilY,
                true, true, false, false);


            // 2. Ortadaki Containment Hub Ana Merkez Odası:
            CreateBox(parent, "Floor_Containment_Hub", new Vector3(38f, floorY, 0f), new Vector3(24f, 0.2f, 5f), Quaternion.identity, floorMat);
            // The hub gets its floor, ceiling and east end wall here. Its long sides at z ±2.5 are
            // formed by the cell frontages, and its west end at x=26 by the junction corners
            // below.
            CreateBox(parent, "Ceiling_Containment_Hub", new Vector3(38f, floorY + ceilY, 0f), new Vector3(24f, 0.2f, 5f), Quaternion.identity, ceilingColorMat);
            CreateBox(parent, "Wall_East_End", new Vector3(50f, floorY + ceilY * 0.5f, 0f), new Vector3(0.35f, ceilY, 5f), Quaternion.identity, wallMat);

            // Bridge_Junction Köşe Spackle Birleşim Duvar spackle'ları (x=26 yanında köşeler)
            CreateBox(parent, "Bridge_Junction_Corner_N", new Vector3(26f, floorY + ceilY * 0.5f, 2.1f), new Vector3(0.35f, ceilY, 0.85f), Quaternion.identity, wallMat);
            // The approach corridor is 3.4 wide (z ±1.7) and the hub 5 wide (z ±2.5). These
            // 0.85-long pieces, centred at z ±2.1, fill the leftover strip on each side at x=26.
            CreateBox(parent, "Bridge_Junction_Corner_S", new Vector3(26f, floorY + ceilY * 0.5f, -2.1f), new Vector3(0.35f, ceilY, 0.85f), Quaternion.identity, wallMat);

            // Containment_Master_Gate_Lock1 (Door_Lock1)
            CreateDoorway(parent, "Containment_Master_Gate_Lock1", new Vector3(36f, floorY, 0f), Vector3.forward, lockedDoorMat, "[LOCK 1] SECTOR 4 GATE");


            // 3. KUZEY HÜCRE SIRALARI (NORTH CELLS)
            // NORTH CELLS Zone (z=2.5 -> 8.5)
            CreateBox(parent, "North_Cells_Continuous_Floor", new Vector3(38f, floorY, 5.5f), new Vector3(24f, 0.2f, 6f), Quaternion.identity, cellColorMat);
            // Each row has one 24-long floor and one ceiling slab; the cells are separated only by
            // the divider walls.
            CreateBox(parent, "North_Cells_Continuous_Ceiling", new Vector3(38f, floorY + ceilY, 5.5f), new Vector3(24f, 0.2f, 6f), Quaternion.identity, ceilingColorMat);
            
            // Kuzey dış duvar (z=8.5, x=38 merkezi uzun)
            CreateBox(parent, "North_Cells_Outer_Wall_N", new Vector3(38f, floorY + ceilY * 0.5f, 8.5f), new Vector3(24f, ceilY, 0.35f), Quaternion.identity, wallMat);
            // Kuzey Batı ve Doğu köşe duvarları (x=26, x=50)
            CreateBox(parent, "North_Cells_Outer_Wall_W", new Vector3(26f, floorY + ceilY * 0.5f, 5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);
            // The outer side walls at x=26 and x=50 line up with the hub's two ends and close the
            // row.
            CreateBox(parent, "North_Cells_Outer_Wall_E", new Vector3(50f, floorY + ceilY * 0.5f, 5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);

            // Kuzey ara bölmeleri (30->38->46)
            CreateBox(parent, "North_Cells_Divider_1_2", new Vector3(34f, floorY + ceilY * 0.5f, 5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);
            // The dividers at x=34 and 42 sit halfway between the cell centres 30, 38 and 46,
            // giving three 8-wide cells.
            CreateBox(parent, "North_Cells_Divider_2_3", new Vector3(42f, floorY + ceilY * 0.5f, 5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);


            // 4. GÜNEY HÜCRE SIRALARI (SOUTH CELLS)
            CreateBox(parent, "South_Cells_Continuous_Floor", new Vector3(38f, floorY, -5.5f), new Vector3(24f, 0.2f, 6f), Quaternion.identity, cellColorMat);
            // Mirrors the north row at negative z, with the outer wall at z=-8.5.
            CreateBox(parent, "South_Cells_Continuous_Ceiling", new Vector3(38f, floorY + ceilY, -5.5f), new Vector3(24f, 0.2f, 6f), Quaternion.identity, ceilingColorMat);
            
            // Güney dış duvar (z=-8.5, x=38 merkezi uzun)
            CreateBox(parent, "South_Cells_Outer_Wall_S", new Vector3(38f, floorY + ceilY * 0.5f, -8.5f), new Vector3(24f, ceilY, 0.35f), Quaternion.identity, wallMat);
            // Güney Batı ve Doğu köşe duvarları (x=26, x=50)
            CreateBox(parent, "South_Cells_Outer_Wall_W", new Vector3(26f, floorY + ceilY * 0.5f, -5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);
            CreateBox(parent, "South_Cells_Outer_Wall_E", new Vector3(50f, floorY + ceilY * 0.5f, -5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);

            // Güney ara bölmeleri (30->38->46)
            CreateBox(parent, "South_Cells_Divider_1_2", new Vector3(34f, floorY + ceilY * 0.5f, -5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);
            CreateBox(parent, "South_Cells_Divider_2_3", new Vector3(42f, floorY + ceilY * 0.5f, -5.5f), new Vector3(0.35f, ceilY, 6f), Quaternion.identity, wallMat);


            // 5. KİLİTSİZ (UNLOCKED) HÜCRE GİRİŞLERİ VE SÜTUNLU PLATFORMLAR (Cell 1, 2, 3, 4, 5, 6)
            float[] cellXValues = new float[] { 30f, 38f, 46f };

            // Each pass builds one north cell (index i+1, so 1..3) and the south cell facing it
            // across the hub (index i+4, so 4..6). The indices only make the piece names unique.
            for (int i = 0; i < 3; i++)
            {
                // a) Kuzey Hücre Girişleri: Cell 1 (x=30), Cell 2 (x=38), Cell 3 (x=46)
                // Giriş posts + lintel + sütun parmaklığı
                BuildCellFrontage(parent, cellXValues[i], floorY, ceilY, isNorth: true, cellIndex: i + 1);

                // b) Güney Hücre Girişleri: Cell 4 (x=30), Cell 5 (x=38), Cell 6 (x=46)
                BuildCellFrontage(parent, cellXValues[i], floorY, ceilY, isNorth: false, cellIndex: i + 4);
            }
        }

        /// <summary>
        /// Builds one cell's front on the hub edge (z 2.5 north, -2.5 south) plus a platform inside
        /// the cell. With cx=30 the 2.6-wide posts cover x 26..28.6 and 31.4..34, so three
        /// frontages fill the whole 24-long hub edge except a 2.8 gap per cell. The 2.8-wide lintel
        /// tops each gap and the bars stand in it.
        /// </summary>
        private void BuildCellFrontage(Transform parent, float cx, float y, float wallH, bool isNorth, int cellIndex)
        {
            float zGatewayPosition = isNorth ? 2.5f : -2.5f;

            // Giriş kolonları ve lento
            CreateBox(parent, $"Cell_Post_L_{cellIndex}", new Vector3(cx - 2.7f, y + wallH * 0.5f, zGatewayPosition), new Vector3(2.6f, wallH, 0.35f), Quaternion.identity, wallMat);
            CreateBox(parent, $"Cell_Post_R_{cellIndex}", new Vector3(cx + 2.7f, y + wallH * 0.5f, zGatewayPosition), new Vector3(2.6f, wallH, 0.35f), Quaternion.identity, wallMat);
            // Centred 0.4 below wallH, this 0.8-high lintel spans 2.8..3.6 above the floor for
            // wallH 3.6.
            CreateBox(parent, $"Cell_Lintel_{cellIndex}", new Vector3(cx, y + wallH - 0.4f, zGatewayPosition), new Vector3(2.8f, 0.8f, 0.35f), Quaternion.identity, wallMat);

            // cx-1.1 ila cx+1.1 arası parmaklık grid (spacing 0.44f)
            for (float barX = cx - 1.1f; barX <= cx + 1.1f; barX += 0.44f)
            {
                // Unity's cylinder mesh is 2 units tall, so a y scale of 1.3 gives 2.6-high bars,
                // and centring them at y+1.3 stands them on the floor. The loop nominally places
                // six bars, at offsets -1.1, -0.66, -0.22, 0.22, 0.66 and 1.1 from cx. barX
                // advances by repeated float addition, and its value is written into each bar's
                // name.
                CreateCylinder(parent, $"Cell_Bar_{cellIndex}_{barX}", new Vector3(barX, y + 1.3f, zGatewayPosition), new Vector3(0.08f, 1.3f, 0.08f), metalMat);
            }

            // Hücre ortasındaki platform
            float zContainmentPlatformPos = isNorth ? 5.5f : -5.5f;
            // Scale (2.5, 0.3, 2.5) makes a disc 2.5 across and 0.6 high. Centring it 0.3 up rests
            // it on the floor, in the middle of the 6-deep cell (z ±5.5).
            CreateCylinder(parent, $"Containment_Platform_{cellIndex}", new Vector3(cx, y + 0.3f, zContainmentPlatformPos), new Vector3(2.5f, 0.3f, 2.5f), metalMat);
        }

        /// <summary>
        /// Builds the basement on a floor at y -4.5 around the spiral stair at (3, -16). From the
        /// stair's south edge at z=-19.8, the main corridor runs to z=-30, the north edge of the
        /// food storage room. A short link at z -15.2..-11.8 has only a west wall and meets the
        /// generator corridor, which starts at x=4.6. Locked rooms sit west (x -10..-2) and east (x
        /// 6..12) of the main corridor at z=-19, each reached by a short branch.
        /// </summary>
        private void BuildFloorMinus1(Transform parent)
        {
            float floorY = -4.5f;
            // Basement ceilings end up at -4.5 + 3.4 = -1.1.
            float ceilH = 3.4f;

            // KAT -1 ÇİZİMDEKİ SARI/GRİ PLANA HARMONİZE EDİLMİŞ HAP FORMUNDA:

            // 1. Merkezi Omurga Aşağıya İnen Ana Koridor:
            CreateCorridor(parent, "Corridor_Basement_Main", new Vector3(3f, floorY, -24.9f), new Vector3(3.2f, 0.2f, 10.2f), ceilH,
                false, false, true, true);

            // 2. Bodrum Omurgadan Generator yoluna geçiş koridoru
            CreateCorridor(parent, "Corridor_Basement_To_Gen", new Vector3(3f, floorY, -13.5f), new Vector3(3.2f, 0.2f, 3.4f), ceilH,
                false, false, false, true);

            // 3. Kilitli Saklama Odaları ve Koridorlar:
            CreateRoomVolume(parent, "Room_Locked_2", new Vector3(-6f, floorY, -19f), new Vector3(8f, 0.2f, 6f), ceilH,
                openNorth: false, openEast: true, openSouth: false, openWest: false);

            // Room_Locked_2 spans x -10..-2, so this door is on its east edge, the room's only
            // doorway side.
            CreateDoorway(parent, "Locked_Door_2", new Vector3(-2f, floorY, -19f), Vector3.forward, lockedDoorMat, "[LOCK 2] SECURE STORAGE");

            // The branch spans x -2..1.4 with north and south walls only, running from the door at
            // x=-2 to the main corridor's west side at x=1.4.
            CreateCorridor(parent, "Branch_To_Locked_2", new Vector3(-0.3f, floorY, -19f), new Vector3(3.4f, 0.2f, 2.8f), ceilH, 
                true, true, false, false);


            // 5. Sağ Soru Odası Locked_Door_Question (Restricted name puzzle):
            CreateRoomVolume(parent, "Room_Locked_Question", new Vector3(9f, floorY, -19f), new Vector3(6f, 0.2f, 6f), ceilH,
                openNorth: false, openEast: false, openSouth: false, openWest: true);

            // Room_Locked_Question spans x 6..12 and is open only to the west, so this door at x=6
            // is its only doorway.
            CreateDoorway(parent, "Locked_Door_Question", new Vector3(6f, floorY, -19f), Vector3.forward, lockedDoorMat, "[LOCK ?] RESTRICTED VAULT");

            // The branch is 1.4 long, covering x 4.6..6.0 between the main corridor's east side
            // and the door.
            CreateCorridor(parent, "Branch_To_Locked_Q", new Vector3(5.3f, floorY, -19f), new Vector3(1.4f, 0.2f, 2.8f), ceilH, 
                true, true, false, false);


            // 6. Geneare Room Machine Control Chain:
            CreateCorridor(parent, "Corridor_To_Generator", new Vector3(8.3f, floorY, -12f), new Vector3(7.4f, 0.2f, 2.8f), ceilH, 
                true, true, false, false);

            // The room spans x 12..24 and z -16..-8 and is open only to the west, where
            // Corridor_To_Generator (x 4.6..12) ends.
            CreateRoomVolume(parent, "Room_Generator_And_Utilities", new Vector3(18f, floorY, -12f), new Vector3(12f, 0.2f, 8f), ceilH,
                openNorth: false, openEast: false, openSouth: false, openWest: true);

            // Geneare Machine sets:
            CreateBox(parent, "Gen_Unit_A", new Vector3(22f, floorY + 1.25f, -10f), new Vector3(2.5f, 2.5f, 3.5f), Quaternion.identity, genMat);
            // The units are 2.5 high and centred 1.25 up, so they stand on the floor plane. At z
            // -10 and -14 they sit side by side in the east part of the room.
            CreateBox(parent, "Gen_Unit_B", new Vector3(22f, floorY + 1.25f, -14f), new Vector3(2.5f, 2.5f, 3.5f), Quaternion.identity, genMat);
            // Rolled 90 degrees about Z, the cylinder lies along X. With the 2-unit mesh height, a
            // y scale of 4 makes it 8 long, running from x 14 to 22 at y -1.7.
            CreateCylinder(parent, "Gen_Pipe_Main", new Vector3(18f, floorY + 2.8f, -10f), new Vector3(0.5f, 4f, 0.5f), Quaternion.Euler(0, 0, 90f), metalMat);


            // 7. Ambar Odası:
            CreateRoomVolume(parent, "Room_Food_Storage", new Vector3(3f, floorY, -34f), new Vector3(12f, 0.2f, 8f), ceilH,
                openNorth: true, openEast: false, openSouth: false, openWest: false);

            // Depo rafları ve sandıklar
            CreateBox(parent, "Storage_Rack_L", new Vector3(-1.8f, floorY + 1.5f, -34f), new Vector3(1.4f, 3.0f, 6.5f), Quaternion.identity, wallMat);
            CreateBox(parent, "Storage_Rack_R", new Vector3(7.8f, floorY + 1.5f, -34f), new Vector3(1.4f, 3.0f, 6.5f), Quaternion.identity, wallMat);
            // The room spans x -3..9 and z -38..-30. The racks at x -1.8 and 7.8 stand 3 high
            // along its west and east sides, and the crate stack sits on the floor near the
            // middle.
            CreateBox(parent, "Crate_Stack_Center", new Vector3(3f, floorY + 0.6f, -35f), new Vector3(2.2f, 1.2f, 2.2f), Quaternion.identity, doorMat);
        }

        /// <summary>
        /// The straight stair climbs 4.5 over 8 along +X, from the ground corridor's east end
        /// (8,0,0) to the upper approach corridor's west end (16,4.5,0), and is 3.4 wide like both
        /// corridors. The spiral stair is centred at (3,0,-16), just south of the spine's end at
        /// z=-13, and descends 4.5 to the basement floor in one full turn.
        /// </summary>
        private void BuildConnectors(Transform parent)
        {

            // ÇİZİMDEKİ KAT +1 & +2 GEÇİŞ MERDİVENİ (Cell A): Kap 1 merkez full steps (16 steps on X=8):
            BuildStraightStaircase(parent, "Stairs_Floor1_To_Floor2", new Vector3(8f, 0f, 0f), new Vector3(16f, 4.5f, 0f), 3.4f, 16);

            // ÇİZİMDEKİ KAT +1 & -1 GEÇİŞ SARMAL DAİRESEL MERDİVENİ (Cell B): Merkez x=3, z=-16.0
            BuildSpiralStaircase(parent, "Spiral_Stairs_To_Basement", new Vector3(3f, 0f, -16f), 3.8f, heightDelta: -4.5f, stepCount: 20);
        }

        /// <summary>
        /// Builds step boxes, one invisible ramp collider from start to end, and side walls, a
        /// ceiling and an underside slab tilted to the same slope. Step depth and slope use only
        /// the X and Y of the span, and the walls are offset along Z, so the pieces line up only
        /// for a run along X.
        /// </summary>
        private void BuildStraightStaircase(Transform parent, string name, Vector3 startPos, Vector3 endPos, float width, int stepCount)
        {
            GameObject stairRoot = new GameObject(name);
            stairRoot.transform.SetParent(parent, false);

            // This is the offset per step. From (8,0,0) to (16,4.5,0) with 16 steps it is (0.5,
            // 0.28125, 0).
            Vector3 direction = (endPos - startPos) / stepCount;
            // The boxes are 5% deeper than the 0.5 run (0.525), so neighbouring steps overlap with
            // no seam.
            float stepDepth = Mathf.Abs(direction.x) * 1.05f;
            float stepHeight = Mathf.Abs(direction.y);

            // 1. Fan-style micro-stair boxes (Solid 3D Depth)
            for (int i = 0; i < stepCount; i++)
            {
                // Step centres sit mid-interval (i + 0.5). Lowering by half a rise puts step i's
                // centre at i × 0.28125 and its top at (i + 0.5) × 0.28125. The first top is
                // therefore about 0.14 and the sixteenth about 4.36, just under the 4.5 landing.
                Vector3 stepPos = startPos + (direction * (i + 0.5f));
                stepPos.y -= (stepHeight * 0.5f); // Notches align
                // These boxes keep the cube's BoxCollider, so they stay solid alongside the ramp
                // collider.
                CreateBox(stairRoot.transform, $"Step_{i + 1}", stepPos, new Vector3(stepDepth, stepHeight, width), Quaternion.identity, floorMat);
            }

            // 2. PERFECTLY SMOOTH PLAYER TRAVERSAL RAMP COLLIDER
            Vector3 centerPos = (startPos + endPos) * 0.5f;
            // For the default stair the centre is (12, 2.25, 0), the length is √(8² + 4.5²) ≈
            // 9.18, and the slope is atan2(4.5, 8) ≈ 29.4 degrees.
            float spanDist = Vector3.Distance(startPos, endPos);
            float spanAngle = Mathf.Atan2(endPos.y - startPos.y, endPos.x - startPos.x) * Mathf.Rad2Deg;

            // A bare GameObject with only a BoxCollider is walkable but invisible. It is 0.1
            // thick, lifted 0.05, and its rotation about Z tilts its X length onto the slope.
            GameObject rampCollider = new GameObject(name + "_SmoothCollider");
            rampCollider.transform.SetParent(stairRoot.transform, false);
            rampCollider.transform.position = transform.TransformPoint(centerPos + Vector3.up * 0.05f);
            // The rotation is composed with the builder's rotation, as in CreateBox, so the ramp
            // and the steps stay aligned if the builder is rotated.
            rampCollider.transform.rotation = transform.rotation * Quaternion.Euler(0, 0, spanAngle);
            BoxCollider rampBC = rampCollider.AddComponent<BoxCollider>();
            rampBC.size = new Vector3(spanDist, 0.1f, width);

            // 3. NORTH SIDE WALL
            float stairCeilH = 3.6f;
            float wallThick = 0.35f;
            // Side walls are pushed out along Z by half the stair width plus half a wall thickness
            // (1.7 + 0.175 = 1.875 for width 3.4), so their inner faces meet the step ends. They
            // are also raised half of stairCeilH, so they extend 3.6 up from the slope's centre
            // line.
            Vector3 cNorth = centerPos + Vector3.forward * (width * 0.5f + wallThick * 0.5f) + Vector3.up * (stairCeilH * 0.5f);
            // Each sloped wall and plate is 0.6 longer than the span (about 9.78 here), so its
            // ends run past the start and end points.
            CreateBox(stairRoot.transform, $"Stair_Wall_North_Solid", cNorth, new Vector3(spanDist + 0.6f, stairCeilH, wallThick),
                Quaternion.Euler(0, 0, spanAngle), wallMat);

            // 4. SOUTH SIDE WALL (Sealed lining the stairs for immersive descent!)
            Vector3 cSouth = centerPos - Vector3.forward * (width * 0.5f + wallThick * 0.5f) + Vector3.up * (stairCeilH * 0.5f);
            CreateBox(stairRoot.transform, $"Stair_Wall_South_Solid", cSouth, new Vector3(spanDist + 0.6f, stairCeilH, wallThick),
                Quaternion.Euler(0, 0, spanAngle), wallMat);

            // 5. OVER-HEAD CEILING CAP / TOP PLATE (Enclosing the room away from stairs notch visibility!)
            Vector3 cTop = centerPos + Vector3.up * stairCeilH;
            // The ceiling and underside plates are as wide as the stair plus both walls (3.4 + 0.7
            // = 4.1). They share the span's tilt and sit 3.6 above and 0.25 below the centre line.
            CreateBox(stairRoot.transform, $"Stair_Ceiling_Solid", cTop, new Vector3(spanDist + 0.6f, 0.25f, width + wallThick * 2f),
                Quaternion.Euler(0, 0, spanAngle), ceilingColorMat);

            // 6. UNDER-BELLY SLAB (Distinguishing the underside topology!)
            Vector3 cBottom = centerPos - Vector3.up * 0.25f;
            CreateBox(stairRoot.transform, $"Stair_Floor_Slab_Solid", cBottom, new Vector3(spanDist + 0.6f, 0.25f, width + wallThick * 2f),
                Quaternion.Euler(0, 0, spanAngle), floorMat);
        }

        /// <summary>
        /// Builds a round shaft around center: wall panels on a circle of the given radius with
        /// three openings, a centre pillar, a cap at center.y + 3.5 (the ground level's ceiling
        /// height) and a slab under the lower floor. It then adds stepCount treads and eight ramp
        /// colliders that follow one full turn downward. The treads' colliders are disabled, so
        /// only the ramps carry the player.
        /// </summary>
        private void BuildSpiralStaircase(Transform parent, string name, Vector3 center, float radius, float heightDelta, int stepCount)
        {
            GameObject spiralRoot = new GameObject(name);
            spiralRoot.transform.SetParent(parent, false);

            // Ortak silindirik dış duvar segmentleri
            int segments = 16;
            // There are 16 positions 22.5 degrees apart, measured from +X toward +Z through the
            // cos and sin below.
            float angleStep = 360f / segments;

            // İç mekan yuvarlak silindir duvarları (Cylinder Wall Spine perimeter!)
            for (int i = 0; i < segments; i++)
            {
                // Merdiven koridor kapı girişleri için bazı segmentler açık bırakılır
                if (i >= 3 && i <= 5) continue;
                if (i >= 11 && i <= 13) continue;
                // Nine positions are skipped in three groups of three: 15, 0 and 1 around +X, 3 to
                // 5 around +Z, and 11 to 13 around -Z. Only panels 2, 6 to 10 and 14 are built.
                // With the basement centre at (3,-16) and radius 3.8, the -Z opening faces the
                // main corridor starting at z=-19.8.
                if (i == 0 || i == 1 || i == 15) continue;

                float angleRad = i * angleStep * Mathf.Deg2Rad;
                Vector3 wallPos = center + new Vector3(
                    Mathf.Cos(angleRad) * radius,
                    (heightDelta + 3.5f) * 0.5f, // Alt kat zemini ile üst kat tavanı arası merkez yarı noktası
                    Mathf.Sin(angleRad) * radius
                );

                // A yaw of 90 minus the position angle turns each panel's width tangent to the
                // circle. At i=4 (90 degrees, on +Z) the yaw is 0 and the panel runs along X.
                Quaternion wallRot = Quaternion.Euler(0, -i * angleStep + 90f, 0);
                // Panel width 3.8 × 0.42 ≈ 1.60 is wider than the 1.48 chord between neighbours,
                // so panels overlap. Height |−4.5| + 3.5 = 8, centred at −0.5, runs from −4.5 to
                // 3.5.
                CreateBox(spiralRoot.transform, $"Spiral_OuterWall_{i}", wallPos, new Vector3(radius * 0.42f, Mathf.Abs(heightDelta) + 3.5f, 0.35f), wallRot, wallMat);
            }

            // Silindirik iç merkez dairesel direk
            CreateCylinder(spiralRoot.transform, "Spiral_CenterPillar", center + Vector3.up * ((heightDelta + 3.5f) * 0.5f), new Vector3(0.6f, Mathf.Abs(heightDelta) * 0.5f + 2f, 0.6f), metalMat);

            // Üst tavan plakası ve alt zemin plakası
            CreateBox(spiralRoot.transform, $"Spiral_Ceiling_Cap", center + Vector3.up * 3.5f, new Vector3(radius * 2.3f, 0.35f, radius * 2.3f), Quaternion.identity, ceilingColorMat);
            // The cap sits 3.5 above center and the slab at heightDelta - 0.2 (-4.7 here). Both
            // are 2.3 radii (8.74) square, wider than the 7.6 wall circle. The pillar above uses
            // the 2-unit cylinder mesh: a y scale of 4.5 × 0.5 + 2 = 4.25 makes it 8.5 tall,
            // centred at -0.5, so it spans -4.75..3.75.
            CreateBox(spiralRoot.transform, $"Spiral_Floor_Slab", center + Vector3.up * (heightDelta - 0.2f), new Vector3(radius * 2.3f, 0.35f, radius * 2.3f), Quaternion.identity, floorMat);

            // 1. Dönen fan-style dairesel basamaklar
            float totalSweepAngle = 360f; // 1 tam tur spiral height!
            // With 20 steps, each one turns 18 degrees and drops 4.5/20 = 0.225.
            float stepAngle = totalSweepAngle / stepCount;
            float stepHeightChange = heightDelta / stepCount;

            for (int i = 0; i < stepCount; i++)
            {
                float angle = i * stepAngle;
                float angleRad = angle * Mathf.Deg2Rad;
                // Steps start at the top: step 1 is at height offset 0 and step 20 at 19 × -0.225
                // = -4.275.
                float currY = center.y + (i * stepHeightChange);

                // Treads are centred on a circle of 0.55 × radius, which is 2.09 for radius 3.8.
                Vector3 stepPos = center + new Vector3(
                    Mathf.Cos(angleRad) * (radius * 0.55f),
                    currY,
                    Mathf.Sin(angleRad) * (radius * 0.55f)
                );

                // A yaw of minus the angle keeps each tread's long X side along the radius. The
                // 3.23-long treads (0.85 × radius) therefore span radii of about 0.48 to 3.71,
                // between the pillar and the walls.
                Quaternion stepRot = Quaternion.Euler(0, -angle, 0);
                var vis = CreateBox(spiralRoot.transform, $"SpiralStep_{i + 1}", stepPos, new Vector3(radius * 0.85f, 0.18f, 0.85f), stepRot, floorMat);
                // The primitive's collider is switched off, so these 0.18-thick treads are only
                // visual; the ramp segments built next provide the walking surface.
                var stepCollider = vis.GetComponent<Collider>();
                if (stepCollider != null) stepCollider.enabled = false;
            }

            // 2. Oyuncu yürüyüşü için segmentli helisel rampa collider'ları
            int rampSegmentsCount = 8;
            // Eight straight segments approximate the helix. Each covers 45 degrees and drops
            // 4.5/8 = 0.5625.
            float sweepPerSegment = 360f / rampSegmentsCount;
            float heightPerSegment = heightDelta / rampSegmentsCount;
            // One segment's arc on the 2.09 circle is 2π × 2.09 / 8 ≈ 1.64 long.
            float segmentArcLength = (2 * Mathf.PI * (radius * 0.55f)) / rampSegmentsCount;

            // Pitch from drop over arc is atan2(0.5625, 1.64) ≈ 18.9 degrees. A positive pitch
            // tips each segment's local +Z end downward, toward increasing angle, which is the
            // direction the treads descend when heightDelta is negative.
            float segmentAngleDeg = Mathf.Atan2(Mathf.Abs(heightPerSegment), segmentArcLength) * Mathf.Rad2Deg;

            for (int j = 0; j < rampSegmentsCount; j++)
            {
                float midAngle = (j + 0.5f) * sweepPerSegment;
                float midAngleRad = midAngle * Mathf.Deg2Rad;
                // Each segment is centred mid-arc and half a drop down, less 0.05 so its
                // 0.12-thick top sits near the path. Segment 1 is at about -0.33 and segment 8 at
                // about -4.27.
                float midY = center.y + ((j + 0.5f) * heightPerSegment) - 0.05f;

                Vector3 rampPos = center + new Vector3(
                    Mathf.Cos(midAngleRad) * (radius * 0.55f),
                    midY,
                    Mathf.Sin(midAngleRad) * (radius * 0.55f)
                );

                // Unity applies Z, then X, then Y, so the pitch tilts the segment first. The yaw
                // of minus midAngle then turns its local Z to (-sin, 0, cos) of that angle,
                // tangent to the circle in the direction of increasing angle.
                Quaternion rampRot = Quaternion.Euler(segmentAngleDeg, -midAngle, 0);

                GameObject seg = new GameObject($"Spiral_SmoothRamp_{j + 1}");
                seg.transform.SetParent(spiralRoot.transform, false);
                // As in CreateBox, rampPos is builder-local and converted through TransformPoint,
                // so the ramps move and turn with the builder.
                seg.transform.position = transform.TransformPoint(rampPos);
                seg.transform.rotation = transform.rotation * rampRot;
                var bc = seg.AddComponent<BoxCollider>();
                // The width matches the treads (0.85 × radius). The length is the arc plus 15%,
                // longer than the chord between segment centres, so consecutive segments overlap
                // at their joints.
                bc.size = new Vector3(radius * 0.85f, 0.12f, segmentArcLength * 1.15f);
            }
        }

        /// <summary>
        /// Builds a box room: a floor slab at center, a ceiling slab wallHeight above it, and a
        /// wall on each edge of the footprint. A closed side gets one solid panel. An open side is
        /// not left empty; it gets a doorway wall with a 2.4 gap through CreateDoorwayWall. The
        /// same size, including its 0.2 thickness, is reused for floor and ceiling.
        /// </summary>
        private void CreateRoomVolume(Transform parent, string name, Vector3 center, Vector3 size, float wallHeight,
            bool openNorth, bool openEast, bool openSouth, bool openWest)
        {
            GameObject roomRoot = new GameObject(name);
            roomRoot.transform.SetParent(parent, false);

            // Floor
            CreateBox(roomRoot.transform, name + "_Floor", center, size, Quaternion.identity, floorMat);
            // Ceiling
            CreateBox(roomRoot.transform, name + "_Ceiling", center + Vector3.up * wallHeight, size, Quaternion.identity, ceilingColorMat);

            float halfX = size.x * 0.5f;
            float halfZ = size.z * 0.5f;
            // Walls are centred at half wallHeight above the floor's centre, so with 3.5 they span
            // 0 to 3.5 and reach the ceiling slab's centre.
            float yPos = center.y + wallHeight * 0.5f;
            float wallThick = 0.35f;

            // North is +Z and east is +X. For Room_Inspection (centre z 0, depth 8) the north wall
            // lands at z=4 and runs 10 along X. North and south pass isZAxis false; east and west
            // pass true.
            if (!openNorth) CreateBox(roomRoot.transform, "Wall_North", new Vector3(center.x, yPos, center.z + halfZ), new Vector3(size.x, wallHeight, wallThick), Quaternion.identity, wallMat);
            else CreateDoorwayWall(roomRoot.transform, "Wall_North_Doorway", new Vector3(center.x, yPos, center.z + halfZ), size.x, wallHeight, false);

            if (!openSouth) CreateBox(roomRoot.transform, "Wall_South", new Vector3(center.x, yPos, center.z - halfZ), new Vector3(size.x, wallHeight, wallThick), Quaternion.identity, wallMat);
            else CreateDoorwayWall(roomRoot.transform, "Wall_South_Doorway", new Vector3(center.x, yPos, center.z - halfZ), size.x, wallHeight, false);

            if (!openEast) CreateBox(roomRoot.transform, "Wall_East", new Vector3(center.x + halfX, yPos, center.z), new Vector3(wallThick, wallHeight, size.z), Quaternion.identity, wallMat);
            else CreateDoorwayWall(roomRoot.transform, "Wall_East_Doorway", new Vector3(center.x + halfX, yPos, center.z), size.z, wallHeight, true);

            if (!openWest) CreateBox(roomRoot.transform, "Wall_West", new Vector3(center.x - halfX, yPos, center.z), new Vector3(wallThick, wallHeight, size.z), Quaternion.identity, wallMat);
            else CreateDoorwayWall(roomRoot.transform, "Wall_West_Doorway", new Vector3(center.x - halfX, yPos, center.z), size.z, wallHeight, true);
        }

        /// <summary>
        /// Splits one wall into two side panels and a lintel around a 2.4 gap at its middle.
        /// isZAxis gives the direction the wall runs: true for east and west walls (along Z), false
        /// for north and south (along X).
        /// </summary>
        private void CreateDoorwayWall(Transform parent, string name, Vector3 center, float totalLength, float wallHeight, bool isZAxis)
        {
            float gap = 2.4f;
            // Each side panel gets half of what the gap leaves. A 10-long wall gives (10 - 2.4)/2
            // = 3.8, centred 1.2 + 1.9 = 3.1 from the middle; an 8-long wall gives 2.8, centred
            // 2.6 out.
            float remain = (totalLength - gap) * 0.5f;
            float wallThick = 0.35f;

            if (isZAxis)
            {
                CreateBox(parent, name + "_Left", center + new Vector3(0, 0, -gap * 0.5f - remain * 0.5f), new Vector3(wallThick, wallHeight, remain), Quaternion.identity, wallMat);
                CreateBox(parent, name + "_Right", center + new Vector3(0, 0, gap * 0.5f + remain * 0.5f), new Vector3(wallThick, wallHeight, remain), Quaternion.identity, wallMat);
                // The 0.8-high lintel is centred 0.4 below the wall top, so a 3.5 wall leaves a
                // 2.7-high opening. Doors from CreateDoorway have their posts at ±1.15, inside the
                // ±1.2 gap.
                CreateBox(parent, name + "_Lintel", center + new Vector3(0, wallHeight * 0.5f - 0.4f, 0), new Vector3(wallThick, 0.8f, gap), Quaternion.identity, wallMat);
            }
            else
            {
                CreateBox(parent, name + "_Left", center + new Vector3(-gap * 0.5f - remain * 0.5f, 0, 0), new Vector3(remain, wallHeight, wallThick), Quaternion.identity, wallMat);
                CreateBox(parent, name + "_Right", center + new Vector3(gap * 0.5f + remain * 0.5f, 0, 0), new Vector3(remain, wallHeight, wallThick), Quaternion.identity, wallMat);
                CreateBox(parent, name + "_Lintel", center + new Vector3(0, wallHeight * 0.5f - 0.4f, 0), new Vector3(gap, 0.8f, wallThick), Quaternion.identity, wallMat);
            }
        }

        /// <summary>
        /// Like CreateRoomVolume, but each side is either a solid wall or nothing, and true here
        /// adds a wall. The positional flags run north, south, east, west. For example,
        /// Corridor_Inspection_Entrance passes true, false, true, true, leaving only its south end
        /// at z=4 open onto the inspection room.
        /// </summary>
        private void CreateCorridor(Transform parent, string name, Vector3 center, Vector3 size, float wallHeight,
            bool hasNorthWall = true, bool hasSouthWall = true, bool hasEastWall = false, bool hasWestWall = false)
        {
            GameObject corridorRoot = new GameObject(name);
            corridorRoot.transform.SetParent(parent, false);

            // Floor
            CreateBox(corridorRoot.transform, name + "_Floor", center, size, Quaternion.identity, floorMat);
            // Ceiling
            CreateBox(corridorRoot.transform, name + "_Ceiling", center + Vector3.up * wallHeight, size, Quaternion.identity, ceilingColorMat);

            float halfX = size.x * 0.5f;
            float halfZ = size.z * 0.5f;
            float yPos = center.y + wallHeight * 0.5f;
            float wallThick = 0.35f;

            // Walls sit centred on the footprint edges, half inside and half outside the floor,
            // the same as in CreateRoomVolume.
            if (hasNorthWall) CreateBox(corridorRoot.transform, name + "_Wall_North", new Vector3(center.x, yPos, center.z + halfZ), new Vector3(size.x, wallHeight, wallThick), Quaternion.identity, wallMat);
            if (hasSouthWall) CreateBox(corridorRoot.transform, name + "_Wall_South", new Vector3(center.x, yPos, center.z - halfZ), new Vector3(size.x, wallHeight, wallThick), Quaternion.identity, wallMat);
            if (hasEastWall) CreateBox(corridorRoot.transform, name + "_Wall_East", new Vector3(center.x + halfX, yPos, center.z), new Vector3(wallThick, wallHeight, size.z), Quaternion.identity, wallMat);
            if (hasWestWall) CreateBox(corridorRoot.transform, name + "_Wall_West", new Vector3(center.x - halfX, yPos, center.z), new Vector3(wallThick, wallHeight, size.z), Quaternion.identity, wallMat);
        }

        /// <summary>
        /// Builds a frame, two side panels and a card reader, plus an optional sign; all pieces use
        /// mat except the reader. forward is the direction the wall runs. Every call here passes
        /// Vector3.forward, so doors stand in walls running along Z, such as a room's east or west
        /// edge.
        /// </summary>
        private void CreateDoorway(Transform parent, string name, Vector3 position, Vector3 forward, Material mat, string signLabel)
        {
            GameObject doorRoot = new GameObject(name);
            doorRoot.transform.SetParent(parent, false);
            Vector3 along = forward.normalized;
            // For forward = +Z, Cross(forward, up) is -X. LookRotation then sends the pieces'
            // local Z to -X and their local X onto +Z, so widths run along the wall and the 0.35
            // thickness runs across it.
            Quaternion rot = Quaternion.LookRotation(Vector3.Cross(along, Vector3.up));
            // The root is placed at the door only for the hierarchy. Its children are positioned
            // by CreateBox from builder-local coordinates, not relative to this root.
            doorRoot.transform.position = transform.TransformPoint(position);
            doorRoot.transform.rotation = transform.rotation * rot;

            // Posts at ±1.15 and panels at ±0.95 (0.35 wide) leave about 1.55 clear between the
            // panels. All offsets run along the forward direction of the wall from the door
            // position.
            CreateBox(doorRoot.transform, "Door_Frame_Left", position - along * 1.15f + Vector3.up * 1.3f, new Vector3(0.25f, 2.6f, 0.35f), rot, mat);
            CreateBox(doorRoot.transform, "Door_Frame_Right", position + along * 1.15f + Vector3.up * 1.3f, new Vector3(0.25f, 2.6f, 0.35f), rot, mat);
            // The 2.55-wide lintel spans the posts' outer faces (1.15 + 0.125 on each side) and
            // sits at 2.6..2.9, directly on top of the 2.6-high posts.
            CreateBox(doorRoot.transform, "Door_Lintel_Top", position + Vector3.up * 2.75f, new Vector3(2.55f, 0.3f, 0.35f), rot, mat);

            // Locked Door Panel Left & Right sliding doors
            CreateBox(doorRoot.transform, "Door_Panel_Left_Open", position - along * 0.95f + Vector3.up * 1.3f, new Vector3(0.35f, 2.5f, 0.1f), rot, mat);
            CreateBox(doorRoot.transform, "Door_Panel_Right_Open", position + along * 0.95f + Vector3.up * 1.3f, new Vector3(0.35f, 2.5f, 0.1f), rot, mat);

            // Iron card reader access panel spackle:
            CreateBox(doorRoot.transform, "Door_Access_CardReader", position + along * 1.35f + Vector3.up * 1.2f, new Vector3(0.2f, 0.35f, 0.1f), rot, metalMat);

            // The card reader sits just outside the right post, 1.35 along the wall. A null or
            // empty label skips the sign; otherwise it goes at 2.85, level with the lintel.
            if (!string.IsNullOrEmpty(signLabel))
            {
                CreateRoomSign(doorRoot.transform, signLabel, position + Vector3.up * 2.85f, isDoorSign: true);
            }
        }

        /// <summary>
        /// Door signs are always built; any other sign is built only when showRoomCenterLabels is
        /// on.
        /// </summary>
        private void CreateRoomSign(Transform parent, string text, Vector3 pos, bool isDoorSign = false)
        {
            if (!isDoorSign && !showRoomCenterLabels)
            {
                return;
            }

            GameObject signRoot = new GameObject("Sign_" + text);
            signRoot.transform.SetParent(parent, false);
            // The root is parented without keeping its world pose, so it inherits the parent's
            // rotation. Subtracting 0.25 of its forward moves it off the wall plane; for doors
            // built with Vector3.forward and an unrotated builder, that is 0.25 toward +X.
            signRoot.transform.position = transform.TransformPoint(pos) - signRoot.transform.forward * 0.25f;

            // Industrial sign base
            GameObject plate = CreateBox(signRoot.transform, "Placard_Plate", pos, new Vector3(3.2f, 0.55f, 0.08f), Quaternion.identity, metalMat);
            // CreateBox placed the plate at pos in world space. These two lines replace that with
            // a 0.05 local offset along the sign's forward and no extra rotation, so the plate
            // follows the sign root.
            plate.transform.localPosition = Vector3.forward * 0.05f;
            plate.transform.localRotation = Quaternion.identity;

            // The text sits on the sign root just in front of the plate's face. A 28 font
            // size with 0.07 character size keeps labels roughly within the 3.2-wide plate.
            TextMesh tm = signRoot.AddComponent<TextMesh>();
            tm.text = text;
            tm.fontSize = 28;
            tm.characterSize = 0.07f;
            tm.anchor = TextAnchor.MiddleCenter;
            tm.alignment = TextAlignment.Center;
            tm.color = new Color(0.9f, 0.95f, 0.85f);
        }

        private GameObject CreateBox(Transform parent, string name, Vector3 pos, Vector3 size, Quaternion rot, Material mat)
        {
            // Every piece gets the cube primitive's BoxCollider, so each wall, floor and prop
            // blocks movement unless a caller disables it. The cube is one unit per side, so
            // localScale equals world size while parents stay unscaled. Position and rotation are
            // given relative to this builder and set after parenting.
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.position = transform.TransformPoint(pos);
            go.transform.rotation = transform.rotation * rot;
            go.transform.localScale = size;
            // With a null material the primitive keeps its default material.
            if (mat != null)
            {
                var renderer = go.GetComponent<Renderer>();
                if (renderer != null) renderer.material = mat;
            }
            return go;
        }

        /// <summary>
        /// Placement works as in CreateBox, but with Unity's cylinder primitive. Its mesh is 1
        /// across and 2 tall, so size.y is half the height, and it carries a CapsuleCollider rather
        /// than a BoxCollider.
        /// </summary>
        private GameObject CreateCylinder(Transform parent, string name, Vector3 pos, Vector3 size, Quaternion rot, Material mat)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.position = transform.TransformPoint(pos);
            go.transform.rotation = transform.rotation * rot;
            go.transform.localScale = size;
            if (mat != null)
            {
                var renderer = go.GetComponent<Renderer>();
                if (renderer != null) renderer.material = mat;
            }
            return go;
        }

        /// <summary>
        /// This overload is for upright cylinders.
        /// </summary>
        private GameObject CreateCylinder(Transform parent, string name, Vector3 pos, Vector3 size, Material mat)
        {
            return CreateCylinder(parent, name, pos, size, Quaternion.identity, mat);
        }

        /// <summary>
        /// Removes leftover objects: default plane, cubes, toy pillars, signs, lights from pre-rebuild scene setups.
        /// Only deletes hierarchy roots (parent == null) that match legacy names.
        /// </summary>
        private void CleanUpLegacySceneObjects()
        {
            // The list combines Unity's default names for newly added planes, cubes and lights
            // with other scene-specific names.
            string[] legacyRootNames =
            {
                "Plane", "Cube", "Cube (1)", "Cube (2)", "Cube (3)", "TestCube",
                "Containment_Cell_Wall", "Cell_Feeding_Slot", "Door_Ambush_Zone", "Ambush_Spawn_Point",
                "Point Light", "Point Light (1)", "Point Light (2)", "Point Light (3)", "Directional Light"
            };

            foreach (string legacyName in legacyRootNames)
            {
                // GameObject.Find returns at most one active object per name. So each rebuild
                // removes at most one object per name, inactive objects are never found, and if
                // the match is a child nothing is removed even when a root with that name exists.
                GameObject found = GameObject.Find(legacyName);
                if (found != null && found.transform.parent == null)
                {
                    // DestroyImmediate lets the removal also work in edit mode.
                    DestroyImmediate(found);
                }
            }
        }

        private Material ceilingColorMat => floorMat;
        private Material cellColorMat => wallMat;
    }
}
