/*
 * A movable marker sprite driven by queued tasks. Callers ask it to glide between two points,
 * resize to match a target's bounds, or show a timed warning animation. Once initialization has
 * found the Animator, Update runs the MOVE, SCALE and WARNING slots in that order each frame. Move
 * and scale share the same sine-based interpolation over elapsed task time. Reset clears every
 * task and any blink effect so an instance can be reused.
 */
using UnityEngine;

using LORBERIA;

using Map = Bom.Map;
using RS = Bom.ResourceString;

namespace Bom
{
  /// <summary>
  /// 出現シンボル
  /// </summary>
  public class TargetMarker : Gimmick
  {
    //------------------------------------------------
    // STATIC
    /// <summary>
    /// タスクの種類
    /// </summary>
    private enum TASK_TYPE
    {
      INITIALIZE = 0,   ///< 初期化処理
      MOVE,             ///< 移動
      SCALE,            ///< スケール
      WARNING,          ///< 警告
      /// <summary>
      /// MAX_NUM ends the per-frame loop in Update, so a slot added before it is run there too.
      /// </summary>
      MAX_NUM,
    }

    // STATIC
    //------------------------------------------------

    /// <summary>
    /// 移動パラメータ
    /// </summary>
    private class MoveParam
    {
      /// <summary> 移動開始位置 </summary>
      public Vector3 startPos = Vector3.zero;
      /// <summary> 移動終了位置 </summary>
      public Vector3 targetPos = Vector3.zero;
      /// <summary> 移動時間 </summary>
      public float time = 1.0f;
    }

    /// <summary>
    /// スケールパラメータ
    /// </summary>
    private class ScaleParam
    {
      /// <summary> スケール開始位置 </summary>
      public Vector3 startScale = Vector3.one;
      /// <summary> スケール終了位置 </summary>
      public Vector3 targetScale = Vector3.one;
      /// <summary> スケール時間 </summary>
      public float time = 1.0f;
    }
    //------------------------------------------------
    // DATA

    /// <summary> アニメーションコンポーネント </summary>
    private Animator m_animationController = null;

    /// <summary> 情報管理 </summary>
    private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

    // DATA
    //------------------------------------------------

    /// <summary>
    /// 起動処理
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    protected override void Update()
    {
      base.Update();

      // 初期化まち
      if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
      {
        m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
        return;
      }

      // While paused, none of the move, scale or warning tasks advance.
      if (IsPause() == true) { return; }

      // 更新処理
      int typeMax = (int)TASK_TYPE.MAX_NUM;
      for (int taskType = (int)TASK_TYPE.MOVE; taskType < typeMax; ++taskType)
      {
        m_taskManager.Execute(taskType);
      }
    }

    /// <summary>
    /// 移動をセット
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="targetPos"></param>
    /// <param name="time"></param>
    public void Move(Vector3 startPos, Vector3 targetPos, float time)
    {
      // A new move request is ignored while one is still pending, rather than replacing it.
      if (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE)) { return; }

      MoveParam param = new MoveParam();
      param.startPos = startPos;
      param.targetPos = targetPos;
      param.time = time;

      m_taskManager.Add((int)TASK_TYPE.MOVE, Task_Move, param);
    }

    /// <summary>
    /// 目標物のサイズに合わせる
    /// </summary>
    /// <param name="target"></param>
    /// <param name="time"></param>
    public void FitSize(GameUnit target, float time, bool scaleDownAnimation = false)
    {
      FitSize(target.GetUnitGraphics2DBounds(), time, scaleDownAnimation);
    }

    /// <summary>
    /// 目標物のサイズに合わせる
    /// </summary>
    /// <param name="target"></param>
    /// <param name="time"></param>
    public void FitSize(Rect target, float time, bool scaleDownAnimation = false)
    {
      // Like Move and SetWarning, this is skipped while a move task is pending.
      if (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE)) { return; }

      Rect targetRect = target;
      Rect myRect = GetUnitGraphics2DBounds();

      // The ratio compares the larger side of each rectangle; e.g. target bounds of 2x1 and own
      // bounds of 4x4 give 2/4 = 0.5.
      float overlapRate = Mathf.Max(targetRect.size.x, targetRect.size.y) / Mathf.Max(myRect.size.x, myRect.size.y);

      Vector3 myScale = transform.localScale;

      ScaleParam param = new ScaleParam();
      // Continuing the example with a local scale of 1, the target scale is 1 × 0.5 × 2 = 1. With
      // scaleDownAnimation the animation starts from twice that, 2, and shrinks; otherwise it
      // starts from the current scale.
      param.targetScale = myScale * overlapRate * 2.0f;
      if (scaleDownAnimation == true)
      {
        param.startScale = param.targetScale * 2.0f;
      }
      else
      {
        param.startScale = myScale;
      }
      param.time = time;

      m_taskManager.Add((int)TASK_TYPE.SCALE, Task_Scale, param);
    }

    /// <summary>
    /// 警告模式に切り替え
    /// </summary>
    /// <param name="time"></param>
    public void SetWarning(float time)
    {
      if (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE)) { return; }

      // The time is boxed as the task parameter, and Task_Warning reads it back as the warning
      // length.
      m_taskManager.Add((int)TASK_TYPE.WARNING, Task_Warning, time);
    }

    /// <summary>
    /// 使いまわせる様に初期化
    /// </summary>
    public void Reset()
    {
      // Removes the queued tasks of every slot, so IsMoving and IsWarning report false afterward.
      m_taskManager.RemoveAll();

      // エフェクトリセット
      if (SystemEffect.IsEffect<BlinkEffect>(this.gameObject))
      {
        SystemEffect.EndEffect(this.gameObject, typeof(BlinkEffect));
      }
    }

    /// <summary>
    /// 移動中かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsMoving()
    {
      return (!m_taskManager.IsEmpty((int)TASK_TYPE.MOVE));
    }

    /// <summary>
    /// 警告中かどうか調べる
    /// </summary>
    /// <returns></returns>
    public bool IsWarning()
    {
      return (!m_taskManager.IsEmpty((int)TASK_TYPE.WARNING));
    }

    /////////////////////////////////////////////////////////

    /// <summary>
    /// 初期化Task
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Initialize(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      // Waits until the game engine instance exists before reading the Animator.
      if (BomGameEngine.GetInstance() == null) { return false; }

      // アニメーション系セット
      GameObject gameunit = GetUnitGraphics2DObject();
      m_animationController = gameunit.GetComponent<Animator>();

      InitializeFinished();
      return true;
    }

    /// <summary>
    /// 移動処理
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Move(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      if (tParam == null || !(tParam is MoveParam)) { return true; }

      MoveParam param = (MoveParam)tParam;
      Vector3 targetPos = param.targetPos;
      Vector3 startPos = param.startPos;
      // trate is elapsed task seconds divided by the move time; e.g. 0.5 s into a 1 s move gives
      // 0.5.
      float trate = fExecSec / param.time;

      // Once the time is used up, the marker snaps exactly to the target position, including its
      // z.
      if (1.0f <= trate)
      {
        transform.position = targetPos;
        return true;
      }

      // a is the sine of trate scaled by Math2D.R_PI_H, used as the fraction of the way from start
      // to target.
      float a = Mathf.Sin(Math2D.R_PI_H * trate);
      Vector3 pos = startPos + (targetPos - startPos) * a;
      // During the move the z coordinate is kept, and only x and y follow the interpolation.
      transform.position = new Vector3(pos.x, pos.y, transform.position.z);
      return false;
    }


    /// <summary>
    /// 拡縮Task
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Scale(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      if (tParam == null || !(tParam is ScaleParam)) { return true; }

      ScaleParam param = (ScaleParam)tParam;
      Vector3 targetScale = param.targetScale;
      Vector3 startScale = param.startScale;
      float trate = fExecSec / param.time;

      if (1.0f <= trate)
      {
        transform.localScale = targetScale;
        return true;
      }

      float a = Mathf.Sin(Math2D.R_PI_H * trate);
      Vector3 scale = startScale + (targetScale - startScale) * a;
      // Uses the same interpolation as Task_Move, but the z scale is set to 1 here, while the
      // final snap uses targetScale's z as given.
      transform.localScale = new Vector3(scale.x, scale.y, 1.0f);
      return false;
    }

    /// <summary>
    /// 警告Task
    /// </summary>
    /// <param name="tThis"></param>
    /// <param name="nExecNum"></param>
    /// <param name="fExecSec"></param>
    /// <param name="tParam"></param>
    private bool Task_Warning(
      TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam
    )
    {
      float limitTime = 1.0f;

      // 警告終了時間
      if (tParam != null)
      {
        limitTime = (float)tParam;
      }

      // The locked animation starts only on the first execution. After limitTime seconds (1 s when
      // no time was given), the normal animation plays and the task returns true.
      if (nExecNum == 1)
      {
        m_animationController.Play("cannon_focus_locked");
      }

      if (fExecSec < limitTime) { return false; }

      m_animationController.Play("enemy_focus01_normal");

      return true;
    }
  }    // class TargetMarker
}    // namespace Bom
