/*
 * Mutable static scene block size, pixel scale, camera depth and UI height ratio, shared
 * program-wide without an instance.
 */
namespace LORBERIA
{
    public class CurrentLevelSettings
    {
        public static float SceneBlockAspect = 25f;
        public static float SceneBlockWidth = 1f;
        /// <summary>
        /// Computed once at type initialization as 1 / 25 = 0.04; later changes to SceneBlockWidth
        /// or SceneBlockAspect do not update it.
        /// </summary>
        public static float SceneBlockHeight = SceneBlockWidth / SceneBlockAspect;
        public static float SceneBlockResolution = 1f;

        public static float PixelsPerUnit = 64f;  // 64px = 1coordinate-meter
        /// <summary>
        /// A separate literal equal to 1 / 64, so changing PixelsPerUnit does not change it.
        /// </summary>
        public static float UnitsPerPixel = 0.015625f;  // 64px = 1coordinate-meter

        public static float CameraZ = -3f;
        public static float UIHeightRatio = 0;
    }
}
