/*
 * Caches sprite sets used to swap character textures. LoadBaseSprite loads every sprite of a
 * texture from the CHARACTER bundle and keeps the set by texture-name hash. LoadSprite rebuilds a
 * sheet of base slices on a replacement texture through CreateChangeSprite and keeps that sheet by
 * the replacement texture's name hash. Within each set, sprites are keyed by the hash of their
 * name, so a slice is looked up with sprite.name.GetHashCode(). Every method locks this instance,
 * and the locks nest, which C# monitors allow on one thread.
 */
using UnityEngine;
using System.Collections.Generic;
using LORBERIA;

namespace Bom
{
    /// <summary>
    /// Spriteのキャッシュ用コンテナ
    /// </summary>
    public class SpriteContainer : SystemBase
    {
        /// <summary>
        /// 差し替え用Sprite格納用
        /// </summary>
        private Dictionary<int, Dictionary<int, Sprite>> m_container = new Dictionary<int, Dictionary<int, Sprite>>();
        /// <summary>
        /// パターン取得用オリジナルSprite格納用
        /// </summary>
        private Dictionary<int, Dictionary<int, Sprite>> m_baseContainer = new Dictionary<int, Dictionary<int, Sprite>>();

        public SpriteContainer(){
        }

        /// <summary>
        /// 差し替え用ベーステクスチャをロードする
        /// </summary>
        /// <param name="texName">テクスチャネーム</param>
        public Dictionary<int, Sprite> LoadBaseSprite(string texName)
        {
            lock (this)
            {
                Dictionary<int, Sprite> ret = null;

                // Only the hash of texName is the key, so two names with the same string hash
                // share one entry.
                int result = texName.GetHashCode();
                m_baseContainer.TryGetValue(result, out ret);

                // キャッシュが存在する場合はそれを返す
                if (ret != null && ret.Count != 0)
                {
                    return ret;
                }

                ResourceManager resourceManager = BomGameEngine.GetInstance().GetResourceManager();
                Object[] objArray = resourceManager.LoadAssets(BomType.ASSET_BUNDLES.CHARACTER.GetTexPath(texName), typeof(Sprite), null);
                if (objArray == null)
                {
                    // A failed load returns null and caches nothing, so the next call tries again.
                    return null;
                }

                ret = new Dictionary<int, Sprite>(objArray.Length);

                foreach(Object obj in objArray)
                {
                    // Assets that are not sprites are skipped.
                    if ((obj is Sprite) == false)
                        continue;
                    
                    Sprite sprite = (Sprite)obj;

                    // ハッシュのために一時的変数に取り出し
                    string spriteName = sprite.name;
                    
                    int nameCode = spriteName.GetHashCode();

                    // Dictionary.Add throws if two sprites in the texture have names with the same
                    // hash, such as duplicate names.
                    ret.Add(nameCode, sprite);
                }

                // キャッシュへ登録
                if (m_baseContainer.ContainsKey(result) == true)
                {
                    // This branch is reached when an empty set was cached earlier; the new set
                    // replaces it.
                    m_baseContainer[result] = ret;
                }
                else
                {
                    m_baseContainer.Add(result, ret);
                }

                return ret;
            }
        }


        /// <summary>
        /// 差し替えテクスチャをロードする
        /// </summary>
        /// <param name="baseSpriteList">差し替え用ベーススライスシートを取得するためのスライスシート</param>
        /// <param name="tex">差し替えテクスチャ</param>
        /// <returns>差し替えたSprite</returns>
        public Dictionary<int, Sprite> LoadSprite(Sprite[] baseSpriteList, Texture2D tex)
        {
            lock (this)
            {
                if (tex == null)
                {
                    return null;
                }

                // テクスチャ名のハッシュをキーに探す
                Dictionary<int, Sprite> ret = null;

                // The key is the replacement texture's name alone and does not include
                // baseSpriteList, so a later call with the same texture name returns the first
                // sheet built, whatever base list is passed.
                int result = tex.name.GetHashCode();
                m_container.TryGetValue(result, out ret);

                // キャッシュが無い場合はキャッシュする
                if (ret == null || ret.Count == 0)
                {
                    ret = CreateChangeSprite(baseSpriteList, tex);
                    if (ret == null)
                    {
                        // When the sheet cannot be built, null is returned and nothing is cached.
                        return null;
                    }

                    // キャッシュへ登録
                    if (m_container.ContainsKey(result) == true)
                    {
                        m_container[result] = ret;
                    }
                    else
                    {
                        m_container.Add(result, ret);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// キャッシュしてあるSpriteを掃除する
        /// </summary>
        public void ClearCache()
        {
            lock (this)
            {
                // Only replacement sheets are dropped; base sprite sets in m_baseContainer stay
                // cached.
                m_container.Clear();
            }
        }

        // ベーススライスシートから差し替えたテクスチャを適応したスライスシートを作る
        protected Dictionary<int, Sprite> CreateChangeSprite(Sprite[] baseSpriteList, Texture2D changeTexture)
        {
            lock (this)
            {
                if (baseSpriteList == null || baseSpriteList.Length == 0 || changeTexture == null)
                {
                    return null;
                }

                Dictionary<int, Sprite> sliceList = new Dictionary<int, Sprite>();
                
                for (int i = 0; i < baseSpriteList.Length; i++)
                {
                    var sprite = baseSpriteList[i];
                    if (sprite == null)
                    {
                        // A single null base sprite aborts the whole sheet rather than leaving a
                        // gap.
                        return null;
                    }

                    // ベースのスライスの範囲を取る
                    Bounds bounds = sprite.bounds;

                    // 中心位置を計算
                    float sx = (-bounds.center.x / bounds.extents.x) / 2 + 0.5f;
                    float sy = (-bounds.center.y / bounds.extents.y) / 2 + 0.5f;

                    Sprite item = null;

                    try
                    {
                        // 差し替えテクスチャで新しくスライスシート生成
                        item = Sprite.Create(
                            changeTexture,
                            sprite.rect,
                            new Vector2(sx, sy),
                            sprite.pixelsPerUnit
                        );
                    }
                    catch (System.Exception)
                    {
                        // Any exception from Sprite.Create makes the whole call return null, and a
                        // null result below does the same.
                        return null;
                    }

                    if (item == null)
                    {
                        return null;
                    }

                    // 名前を引き継ぐ
                    item.name = sprite.name;
                    // リストに追加
                    sliceList.Add(sprite.name.GetHashCode(), item);

                }

                return sliceList;
            }
        }
    }
}
