/*
 * Serializable identity card data built through the constructors, Create or inspector fields, with
 * variants made by Clone and With. Matches compares an expected card with a presented one field by
 * field. Its comparisons are trimmed and case-insensitive, the shift date goes through
 * GameCalendar.Normalize, and a missing birth year is derived from the age, so differently written
 * but equal values still match. Every mismatching group is logged as a warning before the combined
 * result is returned.
 */
using System;
using UnityEngine;


namespace Project.Data
{
    [Serializable]
    public class IDCardData
    {
        [Header("Identity Fields")]
        [SerializeField] private string employeeName = "John Doe";
        [SerializeField] private string employeeId = "SEC-1042";
        [SerializeField] private string department = "Maintenance";
        [SerializeField] private string shiftDate = "Day 1";

        [Header("Visual Representation")]
        [SerializeField] private Color photoColorPlaceholder = Color.cyan;
        [Tooltip("0 ise fotoğraf silüeti isimden türetilir; değilse bu tohumdan (üretilen personel).")]
        [SerializeField] private int photoSeed;

        [Header("Physical Details (optional)")]
        [SerializeField] private string gender = string.Empty;
        [SerializeField] private string age = string.Empty;
        [SerializeField] private string birthYear = string.Empty;
        [SerializeField] private string height = string.Empty;
        [SerializeField] private string skinTone = string.Empty;
        [SerializeField] private string eyeColor = string.Empty;
        [SerializeField] private string hairColor = string.Empty;
        [SerializeField] private string distinguishingFeature = string.Empty;

        public string Gender => gender;
        public string Age => age;
        /// <summary>
        /// Falls back to a year computed from age when none is stored, so a card whose age is only
        /// "30" still reports a birth year.
        /// </summary>
        public string BirthYear => string.IsNullOrEmpty(birthYear) ? GameCalendar.BirthYearForAge(age) : birthYear;
        public string Height => height;
        public string SkinTone => skinTone;
        public string EyeColor => eyeColor;
        public string HairColor => hairColor;
        public string DistinguishingFeature => distinguishingFeature;
        /// <summary>
        /// Only gender is checked; a card with other physical fields filled in but an empty gender
        /// reports false.
        /// </summary>
        public bool HasPhysicalDetails => !string.IsNullOrEmpty(gender);

        public string EmployeeName => employeeName;
        public string EmployeeId => employeeId;
        public string Department => department;
        /// <summary>
        /// Normalized on read, so a stored "Day 3" and "day3" yield the same value.
        /// </summary>
        public string ShiftDate => GameCalendar.Normalize(shiftDate);
        public Color PhotoColorPlaceholder => photoColorPlaceholder;
        public int PhotoSeed => photoSeed;

        public IDCardData() { }

        public IDCardData(string name, string id, string dept, string date, Color photoColor)
        {
            employeeName = name;
            employeeId = id;
            department = dept;
            shiftDate = date;
            photoColorPlaceholder = photoColor;
        }

        /// <summary>
        /// Optional fields left out are stored as null rather than empty; Same and BirthYear treat
        /// null like empty, so this does not change what Matches decides.
        /// </summary>
        public static IDCardData Create(string name, string id, string dept, string date, Color photoColor,
            int photoSeed, string gender = null, string age = null, string birthYear = null, string height = null,
            string skinTone = null, string eyeColor = null, string hairColor = null, string distinguishingFeature = null)
        {
            return new IDCardData(name, id, dept, date, photoColor)
            {
                photoSeed = photoSeed,
                gender = gender,
                age = age,
                birthYear = birthYear,
                height = height,
                skinTone = skinTone,
                eyeColor = eyeColor,
                hairColor = hairColor,
                distinguishingFeature = distinguishingFeature
            };
        }

        // The same identity with a different shift date.
        public IDCardData Clone(string newShiftDate)
        {
            // MemberwiseClone copies every field, and all of them are strings or value types with
            // immutable strings, so assigning fields on the copy never changes the original.
            IDCardData copy = (IDCardData)MemberwiseClone();
            copy.shiftDate = newShiftDate;
            return copy;
        }

        // A copy of this identity with only the given fields changed.
        public IDCardData With(string name = null, string id = null, string dept = null, string date = null, Color? photoColor = null,
            int? seed = null, string birth = null, string heightText = null, string eyes = null, string hair = null)
        {
            // A null argument, or no value, keeps the current field, so a field can be cleared to
            // an empty string here but not to null; gender, age, skin tone and distinguishing
            // feature cannot be changed through this method.
            IDCardData copy = (IDCardData)MemberwiseClone();
            if (name != null) copy.employeeName = name;
            if (id != null) copy.employeeId = id;
            if (dept != null) copy.department = dept;
            if (date != null) copy.shiftDate = date;
            if (photoColor.HasValue) copy.photoColorPlaceholder = photoColor.Value;
            if (seed.HasValue) copy.photoSeed = seed.Value;
            if (birth != null) copy.birthYear = birth;
            if (heightText != null) copy.height = heightText;
            if (eyes != null) copy.eyeColor = eyes;
            if (hair != null) copy.hairColor = hair;
            return copy;
        }

        public bool Matches(IDCardData other)
        {
            if (other == null) return false;

            // All checks run before anything returns, so every mismatching field gets its own
            // warning rather than only the first one.
            bool nameMatch = Same(employeeName, other.employeeName);
            bool idMatch = Same(employeeId, other.employeeId);
            bool deptMatch = Same(department, other.department);
            bool dateMatch = Same(ShiftDate, other.ShiftDate);
            // Colors are compared as RGB hex, so alpha is ignored and channels that round to the
            // same byte count as equal; 0.600 and 0.601 both give 153.
            string mine = ColorUtility.ToHtmlStringRGB(photoColorPlaceholder);
            string theirs = ColorUtility.ToHtmlStringRGB(other.photoColorPlaceholder);
            bool colorMatch = mine == theirs;
            bool seedMatch = photoSeed == other.photoSeed;
            // distinguishingFeature is not part of this comparison. BirthYear is read through the
            // property, so an explicit year on one card matches a year derived from age on the
            // other when the two agree.
            bool physicalMatch = Same(gender, other.gender) && Same(age, other.age)
                && Same(BirthYear, other.BirthYear) && Same(height, other.height)
                && Same(skinTone, other.skinTone) && Same(eyeColor, other.eyeColor)
                && Same(hairColor, other.hairColor);

            if (!nameMatch) Debug.LogWarning($"[ID VERIFY FAIL] Name mismatch: Expected '{employeeName}', presented '{other.employeeName}'");
            if (!idMatch) Debug.LogWarning($"[ID VERIFY FAIL] ID mismatch: Expected '{employeeId}', presented '{other.employeeId}'");
            if (!deptMatch) Debug.LogWarning($"[ID VERIFY FAIL] Dept mismatch: Expected '{department}', presented '{other.department}'");
            if (!dateMatch) Debug.LogWarning($"[ID VERIFY FAIL] Date mismatch: Expected '{ShiftDate}', presented '{other.ShiftDate}'");
            if (!colorMatch) Debug.LogWarning($"[ID VERIFY FAIL] Photo Color mismatch: Expected #{mine}, presented #{theirs}");
            if (!seedMatch) Debug.LogWarning($"[ID VERIFY FAIL] Photo mismatch for '{other.employeeName}'");
            if (!physicalMatch) Debug.LogWarning($"[ID VERIFY FAIL] Physical details mismatch for '{other.employeeName}'");

            return nameMatch && idMatch && deptMatch && dateMatch && colorMatch && seedMatch && physicalMatch;
        }

        private static bool Same(string a, string b)
        {
            // Null, empty and whitespace-only strings all count as equal here; the comparison is
            // ordinal and ignores case.
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
