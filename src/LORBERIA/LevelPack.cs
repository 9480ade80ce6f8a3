using UnityEngine;

namespace LORBERIA
{
    /// <summary>
    /// Asset pairing a root prefab object with a LevelPlayer.LevelSettings value.
    /// </summary>
    public class LevelPack : ScriptableObjectProcessor<LevelPack>
    {
        public Object rootPrefab;
        public LevelPlayer.LevelSettings levelSettings;
    }
} // namespace LORBERIA
