using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace JallaRia
{
    /// <summary>
    /// Small helpers shared by the game scripts: layers, screen positions of world objects, grid
    /// offsets, input, rune texts, angles and cultures.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Pixels between an object's screen point and an indicator placed on one of its sides.
        /// </summary>
        const float UIMargin = 50f;

        /// <summary>
        /// The layer index of a single-layer mask, e.g. a mask of 256 (1 &lt;&lt; 8) gives 8. An
        /// empty mask gives 0.
        /// </summary>
        public static int ToLayer(this LayerMask mask)
        {
            int value = mask.value;
            int layer = 0;
            while (value > 1)
            {
                value >>= 1;
                layer++;
            }

            return layer;
        }

        /// <summary>
        /// Screen position for a UI element shown on the given side of a world object, moved by the
        /// extra offset in pixels.
        /// </summary>
        public static Vector2 GetWorldPositionForUIObject(this GameObject go, UIPosition position, float offsetX = 0, float offsetY = 0)
        {
            var camera = Camera.main;
            var point = camera != null ? camera.WorldToScreenPoint(go.transform.position) : go.transform.position;

            float x = 0, y = 0;
            switch (position)
            {
                case UIPosition.Up: y = 1; break;
                case UIPosition.Down: y = -1; break;
                case UIPosition.Left: x = -1; break;
                case UIPosition.Right: x = 1; break;
                case UIPosition.TopLeft: x = -1; y = 1; break;
                case UIPosition.TopRight: x = 1; y = 1; break;
                case UIPosition.BottomLeft: x = -1; y = -1; break;
                case UIPosition.BottomRight: x = 1; y = -1; break;
            }

            return new Vector2(point.x + x * UIMargin + offsetX, point.y + y * UIMargin + offsetY);
        }

        /// <summary>
        /// Shift that centres the cell pivots of a width x height footprint on the item: half a cell
        /// along each even side, nothing along an odd one. With CellSize 2, a 2 x 3 item gives
        /// (1, 0, 0).
        /// </summary>
        public static Vector3 GetItemOffset(int width, int height)
        {
            float half = Singleton<SettingsHelper>.Instance.CellSize / 2f;
            return new Vector3(width % 2 == 0 ? half : 0, 0, height % 2 == 0 ? half : 0);
        }

        /// <summary>
        /// Movement input on the ground plane, at most length 1.
        /// </summary>
        public static Vector3 GetInputDirection()
        {
            var direction = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            return Vector3.ClampMagnitude(direction, 1f);
        }

        /// <summary>
        /// The rune's translated description (key "rune_" + ID); without one, a description made
        /// from its target, property and value, e.g. "Archer Damage x1.2".
        /// </summary>
        public static string GetTranslation(RuneData rune)
        {
            if (rune == null)
            {
                return "";
            }

            var translation = Singleton<LocalizationHelper>.Instance?.GetTranslation("rune_" + rune.ID);
            if (!string.IsNullOrEmpty(translation))
            {
                return translation;
            }

            return rune.OBJECT + " " + rune.OBJECT_VARIABLE + " x" + rune.VALUE.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An angle brought into 0..360, e.g. 450 gives 90 and -90 gives 270.
        /// </summary>
        public static float ClampRotation(float angle)
        {
            angle %= 360f;
            if (angle < 0)
            {
                angle += 360f;
            }

            return angle;
        }

        /// <summary>
        /// Draws an arrow gizmo from pos along direction, with a head of the given length and
        /// angle.
        /// </summary>
        public static void ForGizmo(Vector3 pos, Vector3 direction, float arrowHeadLength, float arrowHeadAngle)
        {
            Gizmos.DrawLine(pos, pos + direction);
            if (direction == Vector3.zero)
            {
                return;
            }

            var look = Quaternion.LookRotation(direction);
            var right = look * Quaternion.Euler(0, 180 + arrowHeadAngle, 0) * new Vector3(0, 0, 1);
            var left = look * Quaternion.Euler(0, 180 - arrowHeadAngle, 0) * new Vector3(0, 0, 1);
            Gizmos.DrawLine(pos + direction, pos + direction + right * arrowHeadLength);
            Gizmos.DrawLine(pos + direction, pos + direction + left * arrowHeadLength);
        }

        /// <summary>
        /// The culture of a game language name, e.g. "turkish" gives tr-TR; unknown names give
        /// en-US.
        /// </summary>
        public static CultureInfo GetCulture(string language)
        {
            string name;
            switch (language?.ToLowerInvariant())
            {
                case "turkish": name = "tr-TR"; break;
                case "japanese": name = "ja-JP"; break;
                case "french": name = "fr-FR"; break;
                case "spanish": name = "es-ES"; break;
                case "korean": name = "ko-KR"; break;
                case "portuguese": name = "pt-PT"; break;
                case "russian": name = "ru-RU"; break;
                case "chinese": name = "zh-CN"; break;
                case "ukrainian": name = "uk-UA"; break;
                case "italian": name = "it-IT"; break;
                case "polish": name = "pl-PL"; break;
                case "german": name = "de-DE"; break;
                default: name = "en-US"; break;
            }

            try
            {
                return new CultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                // A runtime without culture data knows only the invariant culture.
                return CultureInfo.InvariantCulture;
            }
        }

        public static List<T> GetEnumValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Distinct().ToList();
        }
    }
}
