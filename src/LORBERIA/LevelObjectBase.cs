/*
 * Base class for level objects with overridable hooks: a level activation callback and three
 * queries whose default answers are all false, so subclasses opt in by overriding them.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace LORBERIA
{
    public class LevelObjectBase : ObjectBase
    {
        public LevelObjectBase()
        {
        }

        public virtual void OnLevelActive(bool isActive)
        {
        }

        public virtual bool IsCheckGraphicsBoundsForPack()
        {
            return false;
        }

        public virtual bool CheckGraphicsBoundsForPack( UnityEngine.Rect packRect, UnityEngine.Rect cameraRect )
        {
            return false;
        }

        public virtual bool IsStaticObject()
        {
            return false;
        }
    }
} // namespace LORBERIA
