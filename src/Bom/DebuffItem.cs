using UnityEngine;

namespace Bom
{
    /// <summary>
    /// デバフアイテムクラス
    /// </summary>
    public class DebuffItem : Item
    {
    }
}
