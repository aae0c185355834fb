// Stand-in for the small engine statics: Screen, SystemInfo, QualitySettings, Handheld (movies end at once)
// and the immediate-mode GUI of OnGUI methods (GUI, GUILayout, GUISkin, GUIStyle): nothing is drawn; OnGUI runs once a
// frame and each pass keeps its rows of controls (GUI.Rows: a horizontal group's labels, slider values and buttons); the host
// presses a button with GUI.Press(row, button), which that button answers true in the next pass, and moves a row's
// slider with GUI.Slide(row, value).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class SystemInfo
    {
        public static int systemMemorySize = 4096;
        public static int graphicsMemorySize = 1024;
    }

    public static class QualitySettings
    {
        static int level = 3;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = index; }
        public static int GetQualityLevel() { return level; }
    }

    public enum FullScreenMovieControlMode { CancelOnInput }
    public enum FullScreenMovieScalingMode { AspectFit }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            return true;
        }
    }

    public class RectOffset
    {
        public RectOffset(int left, int right, int top, int bottom) {}
    }

    public class GUIStyle
    {
        public int fontSize;
        public RectOffset padding;
        public float fixedWidth;
        public float fixedHeight;
    }

    public class GUISkin
    {
        public GUIStyle button = new GUIStyle();
        public GUIStyle label = new GUIStyle();
        public GUIStyle horizontalSlider = new GUIStyle();
        public GUIStyle horizontalSliderThumb = new GUIStyle();
        public GUIStyle verticalScrollbar = new GUIStyle();
        public GUIStyle verticalScrollbarThumb = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();

        // What the last OnGUI pass drew: one list per row (a horizontal group, or a control outside any), each control
        // written as the example shows it: "label", = value (a slider), (button).
        public static IReadOnlyList<IReadOnlyList<string>> Rows { get { return drawn; } }
        static List<List<string>> drawn = new List<List<string>>(), drawing = new List<List<string>>();
        static List<string> row;
        static (string row, string button)? press;
        static (string row, float value)? slide;

        static GUI() { EngineHost.OnReset += () => { drawn = new List<List<string>>(); drawing = new List<List<string>>(); row = null; press = null; slide = null; }; }

        // Presses the button of that text in the row that starts with rowStart (any row when null) on the next pass;
        // false when the last pass drew no such button.
        public static bool Press(string rowStart, string button)
        {
            if (!drawn.Any(r => Starts(r, rowStart) && r.Contains("(" + button + ")"))) return false;
            press = (rowStart, button);
            return true;
        }

        // Moves the slider of the row that starts with rowStart to this value on the next pass; false when there is none.
        public static bool Slide(string rowStart, float value)
        {
            if (!drawn.Any(r => Starts(r, rowStart) && r.Any(c => c.StartsWith("= ")))) return false;
            slide = (rowStart, value);
            return true;
        }

        internal static void BeginPass() { drawing = new List<List<string>>(); row = null; }
        internal static void EndPass() { drawn = drawing; press = null; slide = null; }
        internal static void BeginRow() { drawing.Add(row = new List<string>()); }
        internal static void EndRow() { row = null; }

        internal static void Add(string control)
        {
            if (row == null) drawing.Add(new List<string> { control });
            else row.Add(control);
        }

        internal static bool Pressed(string button)
        {
            if (press == null || press.Value.button != button || !Starts(row ?? drawing.Last(), press.Value.row)) return false;
            press = null;
            return true;
        }

        internal static float Slid(float value, float left, float right)
        {
            if (slide == null || !Starts(row ?? drawing.Last(), slide.Value.row)) return value;
            value = Mathf.Clamp(slide.Value.value, left, right);
            slide = null;
            return value;
        }

        static bool Starts(List<string> r, string start)
        {
            return start == null || r.Count > 0 && (r[0] == "\"" + start + "\"" || r[0] == "(" + start + ")");
        }
    }

    public sealed class GUILayoutOption {}

    public static class GUILayout
    {
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption MinHeight(float minHeight) { return new GUILayoutOption(); }

        public static void BeginVertical(params GUILayoutOption[] options) {}
        public static void EndVertical() {}
        public static void BeginHorizontal(params GUILayoutOption[] options) { GUI.BeginRow(); }
        public static void EndHorizontal() { GUI.EndRow(); }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() {}
        public static void Space(float pixels) {}
        public static void FlexibleSpace() {}
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Add("\"" + text + "\""); }
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Add("(" + text + ")");
            return GUI.Pressed(text);
        }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            GUI.Add("= " + value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
            return GUI.Slid(value, leftValue, rightValue);
        }
    }
}
