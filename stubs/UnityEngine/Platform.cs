// Stand-in for the small engine statics: Screen, SystemInfo, QualitySettings, Handheld (movies end at once)
// and the immediate-mode GUI of OnGUI methods (GUI, GUILayout, GUISkin, GUIStyle: nothing is drawn or clicked).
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
        public static void BeginHorizontal(params GUILayoutOption[] options) {}
        public static void EndHorizontal() {}
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() {}
        public static void Space(float pixels) {}
        public static void FlexibleSpace() {}
        public static void Label(string text, params GUILayoutOption[] options) {}
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
    }
}
