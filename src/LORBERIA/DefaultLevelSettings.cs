/*
 * Compile-time defaults for scene block geometry, pixel scale, camera depth and UI height ratio,
 * with the block aspect split into horizontal and vertical parts.
 */
namespace LORBERIA
{
    public class DefaultLevelSettings
    {
        public const float SceneBlockAspectH = 25f;
        public const float SceneBlockAspectV = 1f;
        public const float SceneBlockWidth = 1f;

        public const float SceneBlockResolution = 1f;
        public const float PixelsPerUnit = 64f;

        public const float CameraZ = -3f;
        public const float UIHeightRatio = 0;
    }
} // namespace LORBERIA
