/*
 * Provides static lookups used across the game. Directions are picked from a vector's longer axis,
 * rectangles are built from bounds and camera viewports, and random map cells are chosen by
 * gathering every valid cell and then picking one uniformly. Other helpers find players and count
 * their bombs, allocate free player colours, look up item assets and format text. Most of them
 * read global state through BomGameEngine's common work, so they need it to be set up.
 */
using System.Collections.Generic;
using UnityEngine;
using LORBERIA;

namespace Bom
{
  /// <summary>
  /// 取得系のユーティリティ
  /// 向きは BomType.DIR_TYPE（NON, LEFT, RIGHT, UP, DOWN）で、縦横の長いほうの軸で決める（同じ長さなら横）
  /// </summary>
  public static class GetUtility
  {
    /// <summary>ランダムステージ（RStage）のシーン数</summary>
    private const int RANDOM_SCENE_NUM = 4;

    /// <summary>対戦の説明（解析用）</summary>
    public class BattleDesc
    {
      public string typeName = string.Empty;   //対戦タイプ
      public string sceneName = string.Empty;  //シーン名（名前＋番号）
    }

    #region 向き
    /// <summary>
    /// For example, (3, -5) has the longer y axis and negative y, so it gives DOWN. (2, 2) is a tie
    /// and gives RIGHT, and (0, 0) gives NON.
    /// </summary>
    public static BomType.DIR_TYPE GetDirType(Vector2 vec)
    {
      if (vec.x == 0f && vec.y == 0f)
      {
        return BomType.DIR_TYPE.NON;
      }
      if (Mathf.Abs(vec.y) <= Mathf.Abs(vec.x))
      {
        return (vec.x < 0f) ? BomType.DIR_TYPE.LEFT : BomType.DIR_TYPE.RIGHT;
      }
      return (vec.y < 0f) ? BomType.DIR_TYPE.DOWN : BomType.DIR_TYPE.UP;
    }

    public static BomType.DIR_TYPE GetDirType(MapCell.Position pos)
    {
      return GetDirType(pos.ToVector2());
    }

    public static BomType.DIR_TYPE GetDirTypeReverse(BomType.DIR_TYPE type)
    {
      // NON, or any value other than the four directions, maps to NON.
      switch (type)
      {
        case BomType.DIR_TYPE.LEFT: return BomType.DIR_TYPE.RIGHT;
        case BomType.DIR_TYPE.RIGHT: return BomType.DIR_TYPE.LEFT;
        case BomType.DIR_TYPE.UP: return BomType.DIR_TYPE.DOWN;
        case BomType.DIR_TYPE.DOWN: return BomType.DIR_TYPE.UP;
      }
      return BomType.DIR_TYPE.NON;
    }

    /// <summary>向きの単位ベクトル（NON はゼロ）</summary>
    public static Vector2 GetDirVector(BomType.DIR_TYPE type)
    {
      if (type == BomType.DIR_TYPE.NON)
      {
        return Vector2.zero;
      }
      // DIR_LIST is indexed by the enum value minus one.
      return BomType.GAME_BASE_PARAM.DIR_LIST[(int)type - 1];
    }

    /// <summary>長いほうの軸の単位ベクトル（ゼロはゼロ）</summary>
    public static Vector2 GetLongDirNormal(Vector2 vec)
    {
      return GetDirVector(GetDirType(vec));
    }

    /// <summary>短いほうの軸の単位ベクトル（その軸が 0 なら正の向き）</summary>
    public static Vector2 GetShortDirNormal(Vector2 vec)
    {
      // For example, (5, 0) has x as the longer axis and non-negative y, so it gives up. (0, -3)
      // has y as the longer axis and non-negative x, so it gives right.
      if (Mathf.Abs(vec.y) <= Mathf.Abs(vec.x))
      {
        return (vec.y < 0f) ? Vector3.down : Vector3.up;
      }
      return (vec.x < 0f) ? Vector3.left : Vector3.right;
    }
    #endregion

    #region 矩形
    /// <summary>中心とサイズから矩形</summary>
    public static Rect GetRect(Vector2 center, Vector2 size)
    {
      // For example, center (4, 2) and size (2, 6) give x 3, y -1, width 2 and height 6.
      return new Rect(center.x - size.x * 0.5f, center.y - size.y * 0.5f, size.x, size.y);
    }

    public static Rect ConvertRect(Bounds bounds)
    {
      return new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);
    }

    /// <summary>すべてを囲む矩形（origin からの相対座標。空なら大きさ０）</summary>
    public static Rect GetMaxBounds(Bounds[] boundsList, Vector3 origin)
    {
      if (boundsList == null || boundsList.Length == 0)
      {
        return new Rect();
      }
      // The rectangle starts from the first bounds, and each bounds then widens it to the min and
      // max of both.
      Rect rect = ConvertRect(boundsList[0]);
      foreach (Bounds bounds in boundsList)
      {
        rect = Rect.MinMaxRect(Mathf.Min(rect.xMin, bounds.min.x), Mathf.Min(rect.yMin, bounds.min.y),
          Mathf.Max(rect.xMax, bounds.max.x), Mathf.Max(rect.yMax, bounds.max.y));
      }
      // The z component of origin is dropped when it is cast to Vector2.
      rect.position -= (Vector2)origin;
      return rect;
    }

    /// <summary>ゲームカメラのビューポート矩形をワールド座標の矩形にする</summary>
    public static Rect GetViewportToWorldRect(Rect viewportRect)
    {
      Camera camera = BomGameEngine.GetInstance().GetGameCamera();
      // The negated camera z is used as the viewport depth, which puts both corners on the world
      // plane z = 0 for a camera at negative z looking along +z.
      float z = -camera.transform.position.z;
      Vector3 min = camera.ViewportToWorldPoint(new Vector3(viewportRect.xMin, viewportRect.yMin, z));
      Vector3 max = camera.ViewportToWorldPoint(new Vector3(viewportRect.xMax, viewportRect.yMax, z));
      return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    /// <summary>ゲームカメラの画面全体のワールド矩形</summary>
    public static Rect GetFullScreenWorldRect()
    {
      return GetViewportToWorldRect(new Rect(0f, 0f, 1f, 1f));
    }
    #endregion

    #region マップ・ユニット
    /// <summary>GameUnit.GetClassKey と同じ型のキー</summary>
    public static int GetClassKey<T>() where T : GameUnit
    {
      // The key is the hash of the type's full name string.
      return typeof(T).ToString().GetHashCode();
    }

    public static List<MapCell.Position> CreateCellPositionList(GameObject[] objectList)
    {
      return BomGameEngine.GetCommonWork().Map.ConvertCellPositionList(objectList);
    }

    /// <summary>末端の子オブジェクト（子がなければ自分）</summary>
    public static GameObject[] GetYoungestChildlenObject(Transform parent)
    {
      List<GameObject> list = new List<GameObject>();
      AddYoungestChildlen(parent, list);
      return list.ToArray();
    }

    private static void AddYoungestChildlen(Transform parent, List<GameObject> list)
    {
      // A leaf adds itself and the recursion stops there. For a parent with children A (no
      // children) and B (children C and D), the result is A, C, D.
      if (parent.childCount == 0)
      {
        list.Add(parent.gameObject);
        return;
      }
      foreach (Transform child in parent)
      {
        AddYoungestChildlen(child, list);
      }
    }

    /// <summary>
    /// マップ全体からランダムなセル位置（見つからなければ Position.minus）
    /// filter: 移動判定から除く状態, isEmpty: ユニットのいないセルだけ
    /// </summary>
    public static MapCell.Position GetRandomMapCellPosition(int filter, bool isEmpty = false, System.Random rand = null)
    {
      Map map = BomGameEngine.GetCommonWork().Map;
      MapCell.Position size = map.GetMapSize();
      // The maximum corner is inclusive, so it is the size minus one. For example, a 15×13 map
      // searches (0, 0) to (14, 12).
      return GetRandomCellPosition(map, new MapCell.Position(0, 0), size - MapCell.Position.one, filter, null, isEmpty, rand);
    }

    /// <summary>
    /// center を中心に size の範囲（端を含む）から、noTargetPosList を除いた移動できるセル位置をランダムに選ぶ
    /// 見つからなければ Position.minus
    /// </summary>
    public static MapCell.Position GetRandomAreaPosition(MapCell.Position center, MapCell.Position size, MapCell.Position[] noTargetPosList, bool isEmpty, System.Random rand = null)
    {
      Map map = BomGameEngine.GetCommonWork().Map;
      // Integer halving keeps the area odd. Size (5, 3) gives half (2, 1), which spans 5×3 cells,
      // while size (4, 4) also spans 5×5 cells.
      MapCell.Position half = new MapCell.Position(size.x / 2, size.y / 2);
      return GetRandomCellPosition(map, center - half, center + half, 0, noTargetPosList, isEmpty, rand);
    }

    private static MapCell.Position GetRandomCellPosition(Map map, MapCell.Position min, MapCell.Position max, int filter, MapCell.Position[] noTargetPosList, bool isEmpty, System.Random rand)
    {
      List<MapCell.Position> list = new List<MapCell.Position>();
      for (int x = min.x; x <= max.x; ++x)
      {
        for (int y = min.y; y <= max.y; ++y)
        {
          MapCell cell = map.GetCell(new MapCell.Position(x, y));
          // A cell is skipped when it lies off the map, is not movable under filter, holds a unit
          // while isEmpty is set, or appears in the excluded list.
          if (cell == null || !cell.IsMoveStatus(filter) || (isEmpty && 0 < cell.GetUnitNum())
            || IsUtility.ContainsArray(noTargetPosList, cell.GetPosition()))
          {
            continue;
          }
          list.Add(cell.GetPosition());
        }
      }
      if (list.Count == 0)
      {
        return MapCell.Position.minus;
      }
      // Passing rand makes the pick repeatable from a seed. Otherwise Unity's global random is
      // used.
      int index = (rand != null) ? rand.Next(list.Count) : UnityEngine.Random.Range(0, list.Count);
      return list[index];
    }

    /// <summary>pos に一番近いブロック（isRandom なら同じ距離のものからランダム）</summary>
    public static SoftBlock GetNearBlock(MapCell.Position pos, List<SoftBlock> blockList, bool isRandom)
    {
      List<SoftBlock> nearList = new List<SoftBlock>();
      int nearLength = int.MaxValue;
      foreach (SoftBlock block in blockList)
      {
        int length = (block.GetCellPosition() - pos).Length();
        // A strictly closer block restarts the candidate list, and equal distances are added to
        // it. An empty block list returns null.
        if (length < nearLength)
        {
          nearList.Clear();
          nearLength = length;
        }
        if (length == nearLength)
        {
          nearList.Add(block);
        }
      }
      if (nearList.Count == 0)
      {
        return null;
      }
      // Without isRandom, the first nearest block in list order wins.
      return nearList[isRandom ? UnityEngine.Random.Range(0, nearList.Count) : 0];
    }

    public static T GetEvent<T>() where T : UnitEvent
    {
      IList<GameUnit> list = BomGameEngine.GetCommonWork().UnitContainer.GetTypeListFilter<T>(BomType.UNIT_TYPE.EVENT);
      // Returns the first event unit of type T, or null when there is none.
      return (list.Count == 0) ? null : (T)list[0];
    }
    #endregion

    #region プレイヤー
    /// <summary>プレイヤー番号のプレイヤー（いなければ null）</summary>
    public static Player GetPlayer(int playerNo)
    {
      IList<GameUnit> players = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
      foreach (Player player in players)
      {
        if (player.GetPlayerNo() == playerNo)
        {
          return player;
        }
      }
      return null;
    }

    /// <summary>置いていて、まだ爆発していないボムの数</summary>
    public static int GetMyBombNum(Player player)
    {
      int num = 0;
      IList<GameUnit> bombs = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.BOMB);
      foreach (Bomb bomb in bombs)
      {
        // A bomb counts only if this player owns it, its game object is active and it has not
        // exploded.
        if (bomb.GetOwner() == player && bomb.gameObject.activeSelf && !bomb.IsExplosion())
        {
          ++num;
        }
      }
      return num;
    }

    /// <summary>
    /// 空いているプレイヤー番号（色）。color が空いていればそれ、なければ小さい番号から
    /// NPC の色（4～7）は useNpcColor のときだけ使う。空きがなければ color
    /// </summary>
    public static int GetEmptyPlayerColor(int color, bool useNpcColor)
    {
      // For example, with players 0 and 2 present, color 2 and useNpcColor false, colour 2 is
      // taken, so the scan returns 1. Player numbers outside 0 to max - 1 are ignored.
      int max = useNpcColor ? 8 : 4;
      bool[] used = new bool[max];
      IList<GameUnit> players = BomGameEngine.GetCommonWork().UnitContainer.GetTypeList(BomType.UNIT_TYPE.PLAYER);
      foreach (Player player in players)
      {
        int no = player.GetPlayerNo();
        if (0 <= no && no < max)
        {
          used[no] = true;
        }
      }
      if (0 <= color && color < max && !used[color])
      {
        return color;
      }
      for (int i = 0; i < max; ++i)
      {
        if (!used[i])
        {
          return i;
        }
      }
      // When every slot is taken, the requested colour is returned even though it is in use.
      return color;
    }

    /// <summary>自分の名前（ニックネーム）</summary>
    public static string GetPlayerName()
    {
      return BomGameEngine.GetCommonWork().ServerData.userProfileData.nickname;
    }

    /// <summary>オンライン名を隠す（自分の色なら名前のまま、ほかは色番号の名前）</summary>
    public static string GetHidedOnlineName(string name, int color, int mineColor)
    {
      if (color == mineColor)
      {
        return name;
      }
      // The colour index is shown one-based, so colour 0 appears as 1.
      return string.Format(UIController.GetLang("lang:format.HidedOnlineName"), color + 1);
    }

    /// <summary>ランク名（rankType の書式に rankVar の段階名を入れる）</summary>
    public static string GetRankName(int rankType, int rankVar)
    {
      return string.Format(UIController.GetLang("lang:format.RankType" + rankType),
        UIController.GetLang("lang:format.RankVarStage" + rankVar));
    }

    /// <summary>使用中アバターのスキル効果（比率）</summary>
    public static float GetAvaterSkillBonus(BomType.SKIL_TYPE type)
    {
      return BomUIComponent.GetSkillEffect(type);
    }

    /// <summary>通信対戦プレイヤーのスキル効果（比率）</summary>
    public static float GetBattlePlayerSkillBonus(BomType.SKIL_TYPE type, Garvetra.Bom.Net.Battle.BattlePlayer battlePlayer)
    {
      Garvetra.Bom.PlayerStatus status = battlePlayer.Status;
      int skill = (int)type;
      // The five skill slots are checked in order and the first match wins. A skill in no slot
      // gives 0.
      if (status.Skill1 == skill) { return status.Skill1Value; }
      if (status.Skill2 == skill) { return status.Skill2Value; }
      if (status.Skill3 == skill) { return status.Skill3Value; }
      if (status.Skill4 == skill) { return status.Skill4Value; }
      if (status.Skill5 == skill) { return status.Skill5Value; }
      return 0f;
    }

    /// <summary>プレイヤータイプのアバターコード（4 桁）</summary>
    public static string GetCharacterId(BomType.PLAYER_TYPE type)
    {
      return GetCharacterId((int)type);
    }

    public static string GetCharacterId(int typeId)
    {
      // For example, 12 becomes "0012".
      return typeId.ToString("0000");
    }
    #endregion

    #region アイテム
    public static Sprite GetItemImage(BomType.GIFT.ItemID itemId)
    {
      GiftAssetData.ItemData item = GiftAssetData.GetAsset(itemId);
      return (item != null) ? item.itemImage : null;
    }

    public static string GetItemName(BomType.GIFT.ItemID itemId)
    {
      GiftAssetData.ItemData item = GiftAssetData.GetAsset(itemId);
      return (item != null) ? UIController.GetLang(item.itemName) : string.Empty;
    }

    public static string GetItemUnit(BomType.GIFT.ItemID itemId)
    {
      GiftAssetData.ItemData item = GiftAssetData.GetAsset(itemId);
      return (item != null) ? UIController.GetLang(item.itemUnit) : string.Empty;
    }
    #endregion

    #region 表示・その他
    /// <summary>アプリのバージョン（接続先サーバー）</summary>
    public static string GetVersionNameWithServerName()
    {
      return string.Format("{0}({1})", Application.version, BomType.WEB_API.GetServerName());
    }

    /// <summary>ミリ秒を「秒{区切り}ミリ秒(3 桁)」にする</summary>
    public static string FormatMicroSecondsBySecAndMSec(int milliseconds, string separator = ".")
    {
      // For example, 65432 gives "65.432", and 5 gives "0.005".
      return string.Format("{0}{1}{2:000}", milliseconds / 1000, separator, milliseconds % 1000);
    }

    public static int GetDaysFromSeconds(int seconds)
    {
      // Integer division drops partial days, so 86399 seconds gives 0.
      return seconds / (24 * 60 * 60);
    }

    /// <summary>文字列中の "\n"（2 文字）を改行にする</summary>
    public static string NewLine(string text)
    {
      return text.Replace("\\n", "\n");
    }

    public static string GetRankingTypeName(int rankingType)
    {
      return UIController.GetLang("lang:ranking.typeName" + rankingType);
    }

    /// <summary>シーン番号（sceneId が 0 ならランダムステージの番号を seed から選ぶ）</summary>
    public static int GetSceneId(int sceneId, int seed)
    {
      if (sceneId != 0)
      {
        return sceneId;
      }
      // Masking off the sign bit keeps the value non-negative, so the result is always 1 to 4.
      // Seed 6 gives 3, and seed -1 gives int.MaxValue % 4 = 3, which becomes 4.
      return 1 + (seed & int.MaxValue) % RANDOM_SCENE_NUM;
    }

    /// <summary>今の対戦の説明（レベルが無ければ Unknown）</summary>
    public static BattleDesc GetNowBattleDesc()
    {
      BattleDesc desc = new BattleDesc();
      BattleParameter param = BomGameEngine.GetInstance().GetGameLevelFlow().GetNowLevelParameter<BattleParameter>();
      // With no level parameter the type is Unknown and sceneName stays empty.
      desc.typeName = (param != null) ? param.battleType.ToString() : BattleParameter.BattleType.Unknown.ToString();
      if (param != null)
      {
        desc.sceneName = param.sceneName + param.sceneId;
      }
      return desc;
    }

    /// <summary>
    /// 端末を振動させる（isCheckSetting ならセーブデータの振動設定に従う）
    /// Unity の Handheld.Vibrate は長さを指定できないので milliseconds は使わない
    /// </summary>
    public static void Vibrate(long milliseconds, bool isCheckSetting = true)
    {
      SaveData saveData = BomGameEngine.GetCommonWork().SaveData;
      // If no save data exists, the device vibrates anyway.
      if (isCheckSetting && saveData != null && !saveData.useVibration)
      {
        return;
      }
      Handheld.Vibrate();
    }
    #endregion
  }
}
