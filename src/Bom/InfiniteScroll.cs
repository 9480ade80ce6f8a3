/*
 * Lays out the content's children as a looping strip centred on a scroll position that glides
 * toward the selected position. MoveSelectItem sets the target and marks the layout dirty. Update
 * collects the children once, steps m_position by m_moveSpeed × deltaTime, calls LayoutItems when
 * something changed, and fires onChangeValue once the target is reached. LayoutItems maps each
 * position in a window around the centre onto a child by modulo, so children are reused, and calls
 * onUpdateItem only for children whose position changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Bom
{
    /// <summary>
    /// 端のない横(縦)スクロール
    /// </summary>
    /// <remarks>
    /// コンテンツの子オブジェクトを使い回して、選択位置を中心に並べます。
    /// 子の表示位置が変わるたびに onUpdateItem(位置, 子) を、選択位置に止まった時に onChangeValue(位置) を呼びます。
    /// 位置は負にも、子の数より大きくもなります。
    /// </remarks>
    public class InfiniteScroll : MonoBehaviour
    {
        /// <summary>
        /// 並べる子を持つオブジェクト(未設定ならこのオブジェクト)
        /// </summary>
        [SerializeField]
        private Transform m_content = null;

        /// <summary>
        /// 子の間隔
        /// </summary>
        [SerializeField]
        private float m_itemSize = 100.0f;

        /// <summary>
        /// 縦に並べるか
        /// </summary>
        [SerializeField]
        private bool m_isVertical = false;

        /// <summary>
        /// 1秒あたりに動く子の数
        /// </summary>
        [SerializeField]
        private float m_moveSpeed = 8.0f;

        /// <summary>
        /// 子の表示位置が変わった時の処理(位置, 子)
        /// </summary>
        public Action<int, GameObject> onUpdateItem;

        /// <summary>
        /// 選択位置に止まった時の処理(位置)
        /// </summary>
        public Action<int> onChangeValue;

        /// <summary>
        /// Gathered once by CollectItems; null until the first Update.
        /// </summary>
        private List<Transform> m_items;
        /// <summary>
        /// Position each child was last reported for, by child index. int.MinValue means none yet,
        /// so the next layout reports that child.
        /// </summary>
        private int[] m_itemPositions;
        private int m_selectPosition;
        /// <summary>
        /// Current scroll position in item units, possibly fractional; it equals m_selectPosition
        /// when at rest.
        /// </summary>
        private float m_position;
        private bool m_isMoving;
        private bool m_isDirty = true;

        /// <summary>
        /// 指定した位置の子を選択します。
        /// </summary>
        /// <param name="position">位置</param>
        /// <param name="immediate">true ならスクロールせずにその位置へ移ります</param>
        public void MoveSelectItem(int position, bool immediate)
        {
            m_selectPosition = position;
            if (immediate)
            {
                // With immediate, position and target already match, so the next Update reaches
                // the target in one step, lays out and fires onChangeValue.
                m_position = position;
            }
            m_isMoving = true;
            m_isDirty = true;

            // 表示処理が差し替えられても全ての子を更新する
            if (m_itemPositions != null)
            {
                for (int i = 0; i < m_itemPositions.Length; i++)
                {
                    // Resetting the markers makes the next LayoutItems call onUpdateItem for every
                    // child, even if its position is unchanged.
                    m_itemPositions[i] = int.MinValue;
                }
            }
        }

        private void Update()
        {
            if (m_items == null)
            {
                CollectItems();
            }
            // With no children nothing is laid out and onChangeValue never fires. The empty list
            // is kept, so children are not collected again.
            if (m_items.Count <= 0)
            {
                return;
            }

            if (m_isMoving)
            {
                // At the default speed of 8 and 60 frames per second, move is about 0.133 items
                // per frame.
                float move = m_moveSpeed * Time.deltaTime;
                float diff = m_selectPosition - m_position;
                if (Mathf.Abs(diff) <= move)
                {
                    // Snapping to the exact target is what lets the equality check below succeed
                    // on a float.
                    m_position = m_selectPosition;
                }
                else
                {
                    m_position += (diff > 0.0f) ? move : -move;
                }
                m_isDirty = true;
            }

            if (m_isDirty)
            {
                m_isDirty = false;
                LayoutItems();
            }

            // Runs after layout, so the callback sees the children already in their final places.
            if (m_isMoving && m_position == m_selectPosition)
            {
                m_isMoving = false;
                if (onChangeValue != null)
                {
                    onChangeValue(m_selectPosition);
                }
            }
        }

        /// <summary>
        /// 使い回す子を集めます。
        /// </summary>
        private void CollectItems()
        {
            Transform content = m_content != null ? m_content : transform;
            m_items = new List<Transform>();
            foreach (Transform child in content)
            {
                m_items.Add(child);
            }
            m_itemPositions = new int[m_items.Count];
            for (int i = 0; i < m_itemPositions.Length; i++)
            {
                m_itemPositions[i] = int.MinValue;
            }
        }

        /// <summary>
        /// 現在の位置を中心に子を並べます。
        /// </summary>
        private void LayoutItems()
        {
            int count = m_items.Count;
            int center = Mathf.RoundToInt(m_position);
            // Example: 5 children at m_position 2.3 give center 2 and first 0, so positions 0 to 4
            // are laid out. With 4 children the window runs from center−2 to center+1.
            int first = center - count / 2;
            for (int position = first; position < first + count; position++)
            {
                // 子は位置の剰余で決まるので、位置が動いても同じ子が同じ位置を受け持つ
                int index = ((position % count) + count) % count;
                // Adding count keeps the index above non-negative for negative positions: position
                // −3 with 5 children gives −3 % 5 = −3, then 2, so child 2.
                Transform item = m_items[index];
                // The offset is measured from the current scroll point: position 0 at m_position
                // 2.3 with size 100 sits at −230.
                float offset = (position - m_position) * m_itemSize;
                // A vertical layout negates the offset, so higher positions go downward.
                item.localPosition = m_isVertical ? new Vector3(0.0f, -offset, 0.0f) : new Vector3(offset, 0.0f, 0.0f);

                // Only a change of assigned position triggers onUpdateItem, so during a scroll a
                // child is reported only when it wraps to the other end.
                if (m_itemPositions[index] != position)
                {
                    m_itemPositions[index] = position;
                    if (onUpdateItem != null)
                    {
                        onUpdateItem(position, item.gameObject);
                    }
                }
            }
        }
    }
}
