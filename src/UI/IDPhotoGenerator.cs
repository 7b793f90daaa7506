using System.Collections.Generic;
using Project.Data;
using UnityEngine;

namespace Project.UI
{
    /// <summary>
    /// Procedural "passport photo" for employee ID cards: a 48x60 (4:5 passport
    /// style) point-filtered portrait instead of sprites from disk.
    ///
    /// The photo is a silhouette: the scan "paper" is the background, a
    /// charcoal pictogram blob is the person.
    ///
    /// Known employees get hand-tuned looks; seeded cards derive their look
    /// from the seed and everyone else gets a look hashed from their name —
    /// deterministic, so reopening a card never changes the face. Textures
    /// are cached per key so a card does not allocate a new one on every open.
    /// </summary>
    public static class IDPhotoGenerator
    {
        const int Width = 48, Height = 60;

        /// <summary>
        /// LookFor casts a hash modulo 7 onto this enum, so adding or reordering values changes
        /// every name-derived look.
        /// </summary>
        enum Hair { Short, Long, Bald, Bun, Cap, Curly, SidePart }

        struct Look
        {
            public Hair Hair;
            public bool Glasses;
            public bool Beard;
            public float HeadWidth;
            public float HeadHeight;
            public float Shoulders;
            public bool Collar;
        }

        /// <summary>
        /// Matched by exact, case-sensitive name after trimming. Only unseeded cards consult this
        /// table.
        /// </summary>
        static readonly Dictionary<string, Look> KnownPeople = new Dictionary<string, Look>
        {
            { "Dr. Emily Hayes", new Look { Hair = Hair.Long, HeadWidth = 7.5f, HeadHeight = 13, Shoulders = 14, Collar = true } },
            { "Dr. Richard Coleman", new Look { Hair = Hair.Short, HeadWidth = 10.5f, HeadHeight = 12, Shoulders = 21, Collar = true } },
            { "Dr. Lily Anderson", new Look { Hair = Hair.Curly, HeadWidth = 9f, HeadHeight = 10, Shoulders = 13, Collar = true } },
            { "Dr. Walter Brooks", new Look { Hair = Hair.SidePart, Glasses = true, HeadWidth = 7.5f, HeadHeight = 13.5f, Shoulders = 15, Collar = true } },
            { "Marcus Vance", new Look { Hair = Hair.Short, Beard = true, HeadWidth = 10, HeadHeight = 12, Shoulders = 22 } },
            { "Elena Rostova", new Look { Hair = Hair.Long, HeadWidth = 8.5f, HeadHeight = 11, Shoulders = 15, Collar = true } },
            { "Dr. Alan Aris", new Look { Hair = Hair.Bald, Glasses = true, HeadWidth = 9, HeadHeight = 13, Shoulders = 17, Collar = true } },
            { "Viktor Vance", new Look { Hair = Hair.Cap, HeadWidth = 10, HeadHeight = 11, Shoulders = 23 } },
            { "Jonas Keller", new Look { Hair = Hair.Curly, Glasses = true, HeadWidth = 9, HeadHeight = 11, Shoulders = 18, Collar = true } },
            { "Ayla Demir", new Look { Hair = Hair.Bun, HeadWidth = 8, HeadHeight = 11, Shoulders = 14 } },
            { "Tomas Brandt", new Look { Hair = Hair.SidePart, HeadWidth = 8, HeadHeight = 13, Shoulders = 16 } },
        };

        /// <summary>
        /// Entries are never removed. A texture destroyed elsewhere is drawn again, because the
        /// lookup rejects entries that Unity reports as null.
        /// </summary>
        static readonly Dictionary<string, Texture2D> Cache = new Dictionary<string, Texture2D>();

        /// <summary>
        /// Order matters: seeded looks index into these arrays, so reordering changes the look of
        /// existing seeds.
        /// </summary>
        static readonly Hair[] FemaleHair = { Hair.Long, Hair.Bun, Hair.Curly, Hair.Short, Hair.SidePart };
        static readonly Hair[] MaleHair = { Hair.Short, Hair.Bald, Hair.Cap, Hair.Curly, Hair.SidePart };

        /// <summary>Seeded cards derive the look from seed and gender; others from the employee name.</summary>
        public static Texture2D Get(IDCardData card)
        {
            if (card == null) return null;

            string name = card.EmployeeName ?? string.Empty;
            Color tint = card.PhotoColorPlaceholder;
            // Zero means unseeded. MakeSeed never returns zero, so its seeds always take the
            // seeded path.
            bool seeded = card.PhotoSeed != 0;
            // The tint is part of both keys, so one person shown with two tints gets two textures.
            // Seeded keys also carry the gender text, because it can override the seed's gender
            // bit.
            string key = seeded
                ? $"#{card.PhotoSeed}|{card.Gender}|{ColorUtility.ToHtmlStringRGB(tint)}"
                : name + "|" + ColorUtility.ToHtmlStringRGB(tint);
            if (Cache.TryGetValue(key, out Texture2D cached) && cached != null)
            {
                return cached;
            }

            var look = seeded
                ? LookFromSeed(card.PhotoSeed, IsFemale(card.Gender, card.PhotoSeed))
                : LookFor(name);
            Texture2D texture = Draw(look, tint);
            Cache[key] = texture;
            return texture;
        }

        /// <summary>Stable description of the generated silhouette for tests and diagnostics.</summary>
        public static string Signature(int seed, string gender)
            => Describe(LookFromSeed(seed, IsFemale(gender, seed)));

        public static string SignatureForName(string name)
            => Describe(LookFor(name ?? string.Empty));

        /// <summary>
        /// Bit 0 carries gender, 1 for female. A result of 0 becomes 2, still male, since 0 means
        /// unseeded. Random 7 as male gives 6; random 1 as male gives 0, which becomes 2.
        /// </summary>
        public static int MakeSeed(int random, bool female)
        {
            int seed = (random & ~1) | (female ? 1 : 0);
            return seed == 0 ? 2 : seed;
        }

        public static int SameGenderSeed(int random, int original)
            => MakeSeed(random, (original & 1) == 1);

        /// <summary>
        /// Dimensions are left out; only the discrete features are described.
        /// </summary>
        static string Describe(Look look)
            => $"{look.Hair}|{look.Glasses}|{look.Beard}|{look.Collar}";

        static bool IsFemale(string gender, int seed)
        {
            // A non-blank gender string overrides the seed bit. Anything starting with F or f
            // after trimming is female and everything else is male.
            return string.IsNullOrWhiteSpace(gender)
                ? (seed & 1) == 1
                : gender.Trim().StartsWith("F", System.StringComparison.OrdinalIgnoreCase);
        }

        static Look LookFromSeed(int seed, bool female)
        {
            // The shift-multiply rounds spread the seed's bits over the fields read below.
            // Negative seeds are reinterpreted, not rejected.
            uint value = unchecked((uint)seed);
            value ^= value >> 16;
            value *= 0x7feb352dU;
            value ^= value >> 15;
            value *= 0x846ca68bU;
            value ^= value >> 16;
            Hair[] hairChoices = female ? FemaleHair : MaleHair;
            // Hair is value mod 5. Glasses and beard each need a 2-bit field to be zero, and the
            // beard applies only to men; collar needs one bit. Head width spans 7.5 to 9.3 for
            // women and 8.5 to 10.3 for men. Shoulders span 13 to 17.9 and 16 to 23.7.
            return new Look
            {
                Hair = hairChoices[value % (uint)hairChoices.Length],
                Glasses = ((value >> 4) & 3u) == 0u,
                Beard = !female && ((value >> 7) & 3u) == 0u,
                HeadWidth = (female ? 7.5f : 8.5f) + ((value >> 10) & 3u) * 0.6f,
                HeadHeight = 11f + ((value >> 13) & 3u) * 0.7f,
                Shoulders = (female ? 13f : 16f) + ((value >> 16) & 7u) * (female ? 0.7f : 1.1f),
                Collar = ((value >> 20) & 1u) == 0u
            };
        }

        static Look LookFor(string name)
        {
            // The hash below runs over the untrimmed name, so leading or trailing spaces change an
            // unknown person's look.
            if (KnownPeople.TryGetValue(name.Trim(), out var look)) return look;
            // FNV-1a over the name: stable across runs and platforms
            // (string.GetHashCode is randomized per process in .NET Core).
            uint h = 2166136261u;
            foreach (char c in name) h = (h ^ c) * 16777619u;
            // All seven hair styles and the beard are open to every name, regardless of gender.
            // Head width spans 8 to 10.1 and shoulders 14 to 23.1.
            return new Look
            {
                Hair = (Hair)(h % 7),
                Glasses = ((h >> 4) & 3) == 0,
                Beard = ((h >> 7) & 3) == 0,
                HeadWidth = 8f + ((h >> 10) & 3) * 0.7f,
                HeadHeight = 11f + ((h >> 13) & 3) * 0.7f,
                Shoulders = 14f + ((h >> 16) & 7) * 1.3f,
                Collar = ((h >> 20) & 1) == 0
            };
        }

        static Texture2D Draw(Look look, Color photo)
        {
            var tex = new Texture2D(Width, Height, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                name = "IDPhoto"
            };

            // "Scan paper": the photo's own color washed toward grey, with
            // faint scan-line banding so it reads as a printed photo.
            // Every pixel is opaque so the portrait fully covers whatever
            // the card draws beneath it.
            Color paper = Color.Lerp(new Color(photo.r, photo.g, photo.b, 1f),
                new Color(0.45f, 0.45f, 0.45f, 1f), 0.25f);
            Color ink = new Color(0.05f, 0.055f, 0.07f, 1f);

            // Horizontal centre of the 48-pixel width; changing Width needs this changed too.
            const float cx = 24f;
            // Head sits on a shoulder line; numbers picked by eye to read
            // through the card's point filtering.
            const float headY = 37f;
            // SetPixel rows count up from the bottom, so a larger y is higher. HeadHeight 13 puts
            // the chin at y 24, the shoulder top at 19 and the crown at 50.
            float chinY = headY - look.HeadHeight;
            float shoulderTop = chinY - 5f;

            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    float px = x + 0.5f, py = y + 0.5f;
                    // Slight top-to-bottom exposure falloff plus banding,
                    // like a low-contrast phone photo on scanner paper.
                    float gloom = Mathf.Lerp(0.72f, 1.08f, y / (float)Height);
                    Color bg = paper * (gloom * (y % 4 == 0 ? 0.94f : 1f));
                    // Multiplying a Color scales alpha too, so alpha is reset to keep every pixel
                    // opaque.
                    bg.a = 1f;

                    Color c = bg;
                    // Layers overwrite in order: figure, then collar notch, then glasses, so the
                    // later ones show over the ink.
                    if (IsFigure(look, px, py, cx, headY, chinY, shoulderTop)) c = ink;

                    // Collar: a light V notch below the neck.
                    if (look.Collar && py < shoulderTop - 1f && Mathf.Abs(px - cx) < (shoulderTop - 1f - py) * 0.5f
                        && py > shoulderTop - 9f)
                        c = Color.Lerp(ink, bg, 0.75f);

                    // Glasses are the one face-part loud enough to read at this size.
                    if (look.Glasses)
                    {
                        float dy = Mathf.Abs(py - (headY + 1f));
                        // Two lenses sit 0.42 head widths either side of centre, one pixel above
                        // the head's centre line. HeadWidth 9 puts them at x 24 ± 3.78.
                        float dx = Mathf.Abs(Mathf.Abs(px - cx) - look.HeadWidth * 0.42f);
                        if (dy < 1.3f && dx < 2.2f) c = Color.Lerp(bg, Color.white, 0.55f);
                    }

                    tex.SetPixel(x, y, c);
                }
            }

            // Uploads all SetPixel writes at once; without it the texture shows none of them.
            tex.Apply();
            return tex;
        }

        static bool IsFigure(Look look, float x, float y, float cx, float headY, float chinY, float shoulderY)
        {
            float dx = x - cx;

            // Head + chin as one ellipse.
            float halfW = look.HeadWidth;
            // HeadWidth and HeadHeight are semi-axes, so a HeadWidth of 9 gives a head 18 pixels
            // wide.
            if (Ellipse(dx, y - headY, halfW, look.HeadHeight)) return true;

            // Ears, hidden by long hair.
            if (look.Hair != Hair.Long && Ellipse(Mathf.Abs(dx) - halfW, y - headY, 1.6f, 2.6f)) return true;

            // Chin/neck stub.
            if (Mathf.Abs(dx) < halfW * 0.5f && y < chinY + 3f && y > shoulderY - 2f) return true;

            // Shoulder mass: rounded top, straight bottom at the crop edge.
            if (Ellipse(dx, y - (shoulderY - 9f), look.Shoulders, 10f)) return true;
            // Fills straight down from the shoulder ellipse's centre to the bottom row.
            if (Mathf.Abs(dx) < look.Shoulders && y < shoulderY - 9f) return true;

            // Beard: a strip under the chin.
            if (look.Beard && Ellipse(dx, y - (chinY + 1f), halfW * 0.9f, 5f)) return true;

            float crownY = headY + look.HeadHeight;

            // Hair silhouettes around the head.
            switch (look.Hair)
            {
                case Hair.Short:
                    // Each y > headY test keeps hair on the upper half of the head, leaving the
                    // face clear.
                    return Ellipse(dx, y - (headY + 2f), halfW + 1.2f, look.HeadHeight + 0.5f) && y > headY;
                case Hair.Long:
                    // Below shoulder level the shoulders ellipse visually covers it.
                    if (Ellipse(dx, y - (headY + 1f), halfW + 2.5f, look.HeadHeight + 1.5f)) return true;
                    return Mathf.Abs(dx) < halfW + 2.5f && y < headY && y > shoulderY - 6f;
                case Hair.Bun:
                    return Ellipse(dx, y - (crownY + 2.5f), 4f, 3.5f)
                        || (Ellipse(dx, y - (headY + 1f), halfW + 0.8f, look.HeadHeight + 0.5f) && y > headY);
                case Hair.Cap:
                    if (Ellipse(dx, y - (headY + 4f), halfW + 0.8f, look.HeadHeight - 2f) && y > headY + 4f) return true;
                    // The brim is offset 2 pixels toward larger x.
                    return Mathf.Abs(dx - 2f) < halfW + 4f && y > headY + 3f && y < headY + 5.5f; // brim
                case Hair.Curly:
                    // Seven curls run from angle 0 to π: i = 0 at the right, 3 on top and 6 at the
                    // left.
                    for (int i = 0; i < 7; i++)
                    {
                        float ang = Mathf.PI * i / 6f;
                        float bx = Mathf.Cos(ang) * (halfW + 1f);
                        float by = headY + 2f + Mathf.Sin(ang) * (look.HeadHeight + 0.5f);
                        if (Ellipse(dx - bx, y - by, 3.4f, 3.4f)) { return true; }
                    }
                    return false;
                case Hair.SidePart:
                    // The ellipse is shifted 2 pixels toward smaller x for the parted side.
                    return y > headY + 2f && Ellipse(dx + 2f, y - (headY + 4f), halfW + 2f, look.HeadHeight - 0.5f);
                default:
                    return false;
            }
        }

        static bool Ellipse(float dx, float dy, float rx, float ry)
        {
            // Radii must be non-zero; every caller passes positive ones.
            return dx * dx / (rx * rx) + dy * dy / (ry * ry) <= 1f;
        }
    }
}
