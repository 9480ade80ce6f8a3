/*
 * Runs a side-scrolling level built from rectangular SceneBlock areas. Loading gathers the blocks,
 * picks a start block and activates it. Each UpdateSystem call, while loaded and not paused, moves
 * every registered camera through a fixed chain of steps: notify timers, shift offset,
 * adjustments, smoothing, scroll locks, then clamping to the block and its enterable next blocks.
 * The current block switches once a camera view lies wholly inside a next block, and blocks left
 * behind lose their children a little at a time unless those are still visible in the current
 * block. Cameras are registered after a load, since registration reads the current block, and
 * Unload resets cameras, locks, listeners and queues. Static helpers sort scene objects into
 * blocks by renderer bounds and compute view rects from the sizes that LevelSettings.Apply
 * publishes to CurrentLevelSettings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Bom;

namespace LORBERIA
{

	public partial class LevelPlayer : SystemBase
	{
        /// <summary>
        /// Seconds a camera must stay within range of a registered notify target before the
        /// matching notify event fires again; the timer then restarts from zero.
        /// </summary>
        public readonly static float    NotifyMaxTime   = 5f;
        /// <summary>
        /// Fraction of the block width (left/right) or height (up/down) that sets how close a
        /// camera must be to a notify target; with a block width of 16 the horizontal range is 4
        /// units.
        /// </summary>
        public readonly static float    NotifyDistance  = 0.25f;

        /// <summary>
        /// Each shift update keeps 97% of the gap between the current and target offsets, so one
        /// step from 0 toward 1 gives 0.03 and the next gives 0.0591.
        /// </summary>
        private static readonly float   cameraShiftSpeed = 0.97f;       // カメラシフトの速度。（値が1に近いほど移動が遅い）
        /// <summary>
        /// Each smoothing update advances the elapsed smooth time by 2.5% of the time still left
        /// (at least 0.0007), giving a fast start and a slow finish; with a 0.5 maximum the first
        /// step is 0.0125.
        /// </summary>
        private static readonly float   cameraSmoothSpeed = 0.025f;     // カメラスム―ズの速度。（値が小さいほど移動が遅い）

        /// <summary>
        /// Widens the shared edge span stored in BorderInfo on both ends, so a view rect exactly as
        /// tall or wide as the shared edge still counts as fitting inside it.
        /// </summary>
        public static float             BorderMargin    = 0.001f;
        /// <summary>
        /// Tolerance used when deciding whether the current block's edge lies within a next block's
        /// span, so blocks that nearly touch still count as adjacent.
        /// </summary>
        public static float             SceneBlockMargin = 0.3f;

        /// <summary>
        /// Blocks the cameras have left; CheckDestroyCandidates strips their children over several
        /// updates and deactivates each block once it has no children left.
        /// </summary>
        private List<SceneBlock>        destroyCandidates = new List<SceneBlock>();
        /// <summary>
        /// Objects of a left-behind block that still overlapped the current block when examined;
        /// they are kept and counted as remaining on later passes, and the set is emptied on every
        /// block switch.
        /// </summary>
        private HashSet<GameObject>     destroyPendings = new HashSet<GameObject>();
        /// <summary>
        /// Per-camera notify targets, created lazily by GetNotifyMoveInfo and replaced wholesale by
        /// ResetNotifyMove.
        /// </summary>
        public Dictionary<Camera, NotifyMoveInfo>   notifyMoveMap = new Dictionary<Camera, NotifyMoveInfo>();

        /// <summary>
        /// Settings whose Apply call publishes block size and related values to
        /// CurrentLevelSettings at load; replaced by the scene's TestLevelSettings when loading
        /// from the current scene.
        /// </summary>
        public LevelSettings            levelSettings = new LevelSettings();

        /// <summary>
        /// Scroll lock state: lockX/lockY hold the locked coordinate (within 0.01 of zero means
        /// unlocked), lockA the extra span the camera may move beyond it, lockO a perpendicular
        /// position the camera is eased toward, and lockT the seconds that easing has run. lockA
        /// and lockO are shared by both axes, so setting or clearing one axis's lock overwrites the
        /// other's span and offset.
        /// </summary>
        private float                   lockX;
        private float                   lockY;
        private float                   lockA;
        private float                   lockO;
        private float                   lockT;

        /// <summary>
        /// When true, CheckCameraShift keeps each camera's shift target unchanged instead of
        /// choosing it from the block's shift rect; the offset still converges toward the existing
        /// target.
        /// </summary>
        private bool                    isShiftLock;

        /// <summary>
        /// One entry per registered camera, holding that camera's movement state; emptied on load
        /// and on unload.
        /// </summary>
        private List<CameraInfo>        cameraList = new List<CameraInfo>();    // カメラ情報
        /// <summary>
        /// Multicast delegate that each InvokeOn method calls after the scene block's own handler;
        /// null when nothing is registered.
        /// </summary>
        private Action<EventType, SceneBlock>   eventListeners;
        /// <summary>
        /// Largest absolute block edge along the progress axis, set by CalcLevelProgressMax at load
        /// and used as the far end in GetLevelProgress.
        /// </summary>
        private float                   levelProgressMax;
        private LevelProgressDirection  levelProgressDirection = LevelProgressDirection.Horizontal;
        /// <summary>
        /// isProgressEnd becomes true once progress reaches 1 while isLockProgressEnd is false;
        /// ResetProgress clears both.
        /// </summary>
        private bool                    isProgressEnd;
        private bool                    isLockProgressEnd;
        /// <summary>
        /// Set to Active on load and on each block switch, to Next when Next() opens a following
        /// block, and to Init by Unload.
        /// </summary>
        private SceneBlockState         currentSceneBlockState = SceneBlockState.Init;

        /// <summary>
        /// All SceneBlock objects found at load; the first one becomes current when no block has
        /// Type.Start.
        /// </summary>
        private SceneBlock[]            sceneBlocks;
        private SceneBlock              currentSceneBlock;

        /// <summary>
        /// isLoaded gates UpdateSystem and the load methods; isStarted makes OnLevelStarted fire
        /// once, after the first full update of each load.
        /// </summary>
        private bool                    isLoaded = false;
        private bool                    isStarted = false;
        private bool                    isPaused = false;

        /// <summary>
        /// Destroyed by Unload when set.
        /// </summary>
        private GameObject              rootObject;

        #region インターフェイス
        public bool                 IsLoaded    { get { return this.isLoaded; } }
        public GameObject           RootObject  { get { return this.rootObject; } }
        #endregion

        #region オーバーライドされたメソッド
        /// <summary>
        /// Per-frame driver. The steps run in a fixed order: shift, adjustment and smoothing move
        /// the camera first, the scroll lock and the border clamp then correct that result, the
        /// block switch is judged on the corrected position, and cleanup of left-behind blocks uses
        /// the new current block's rect. OnLevelStarted fires after the first full pass, so its
        /// handlers see cameras already placed.
        /// </summary>
        public void UpdateSystem()
        {
            if (!this.isLoaded) { return; }
            if (this.isPaused) { return; }

            CheckNotifyMove();
            CheckCameraShift();
            CheckCameraAdjustment();
            CheckCameraSmooth();
            CheckCameraMovement();
            CheckCameraBound();
            CheckCameraBoundForNext();
            CheckDestroyCandidates();

            if (!this.isStarted) {
                this.isStarted = true;
                InvokeOnLevelStarted(null);
            }
        }

        /// <summary>
        /// Unloads only when a level is loaded, so repeated calls do nothing.
        /// </summary>
        public void Clear()
        {
            if (this.isLoaded) {
                Unload();
            }
        }

        /// <summary>
        /// 一時停止状態を設定する
        /// </summary>
        public void SetPaused(bool flag)
        {
            // While true, UpdateSystem returns before any camera step or notify timer runs.
            this.isPaused = flag;
        }
        #endregion

        #region 各種設定
		/// <summary>
		/// 横方向カメラスクロールをロックして指定の x 座標にカメラを固定する
		/// </summary>
		/// <param name="x">x.</param>
		public void SetHorizontalLock(float x, float a = 0f, float o = 0f)
		{
			// Locks the camera x to the range from x to x+a (in either order) and, when o is
			// non-zero, eases the camera y down toward o (see CheckCameraMovement). Also
			// overwrites any a and o set by SetVerticalLock.
			this.lockX = x;
			this.lockA = a;
            this.lockO = o;
		}

        public void UnsetHorizontalLock()
        {
            // Clears the horizontal lock together with the shared a and o values, so a vertical
            // lock set earlier loses its span and offset too; lockT is left as it is.
            this.lockX = 0f;
            this.lockA = 0f;
            this.lockO = 0f;
        }

		/// <summary>
		/// 縦方向カメラスクロールをロックして指定の y 座標にカメラを固定する
		/// </summary>
		/// <param name="y">y.</param>
		public void SetVerticalLock(float y, float a = 0f, float o = 0f)
		{
			// Locks the camera y to the range from y to y+a and, when o is non-zero, eases the
			// camera x toward o; a and o replace the values a horizontal lock may have set.
			this.lockY = y;
			this.lockA = a;
            this.lockO = o;
		}

        public void UnsetVerticalLock()
        {
            // Clears the vertical lock and the shared a and o values; lockT keeps its count.
            this.lockY = 0f;
            this.lockA = 0f;
            this.lockO = 0f;
        }

		/// <summary>
		/// 各軸のスクロールロック指定がされているかどうか
		/// </summary>
		public bool IsLocking()
		{
			// True when either axis holds a coordinate at least 0.01 away from zero;
			// CheckCameraShift stops re-choosing shift targets while this holds.
			return this.IsLockingHorizontal() || this.IsLockingVertical();
		}

        /// <summary>
        /// スクロールのロックを考慮した移動ベクトルを取得する
        /// </summary>
        /// <returns>The delta vector with lock.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="camera"></param>
        /// <param name="isAvoidExodus"></param>
        public Vector3 GetDeltaVectorWithLock(Rect rect, Camera camera, bool isAvoidExodus = false)
        {
            // Starts from the clamp vector that keeps rect inside the current block and its
            // enterable next blocks, then may replace the x part so rect stays inside the camera
            // view horizontally.
            Vector3 deltaVector = GetDeltaVector(rect, isAvoidExodus);
            SceneBlock sceneBlock = GetCurrentSceneBlock();

            // With a horizontal lock the view centre is taken as lockX, otherwise as the camera's
            // present x.
            float cameraX = IsLockingHorizontal() ? this.lockX : camera.transform.position.x;

            // d measures how far rect.min.x lies right of the view's left edge; when d is not
            // positive and below the current x, x becomes -d, pushing rect back in. Example: view
            // centre 10 and block width 8 give a left edge of 6; rect.min.x 5 gives d = -1, so x
            // becomes 1 whenever the clamp's x was above -1.
            if (IsLockingHorizontal() || sceneBlock.scrollLockInfo.lockLeft) {
                float x = cameraX - CurrentLevelSettings.SceneBlockWidth / 2f;
                float d = rect.min.x - x;
                if (d <= 0f && d < deltaVector.x) {
                    deltaVector.x = -d;
                }
            }
            // Mirror for the right edge: d is how far rect.max.x passes the view's right edge, and
            // a non-negative d above the current x replaces x with -d, pulling rect left. Example:
            // right edge 14 and rect.max.x 15 give d = 1 and x = -1.
            if (IsLockingHorizontal() || sceneBlock.scrollLockInfo.lockRight) {
                float x = cameraX + CurrentLevelSettings.SceneBlockWidth / 2f;
                float d = rect.max.x - x;
                if (d >= 0f && d > deltaVector.x) {
                    deltaVector.x = -d;
                }
            }
            return deltaVector;
        }

        public void ResetBorderLock()
        {
            // Clears both axis locks, the shared span and offset, and the easing timer; Unload
            // calls this.
            this.lockX = 0f;
            this.lockY = 0f;
            this.lockA = 0f;
            this.lockO = 0f;
            this.lockT = 0f;
        }

        /// <summary>
        /// 横方向をスクロールロックしているかを返します。
        /// </summary>
        /// <returns><c>true</c>, if locking horizontal was ised, <c>false</c> otherwise.</returns>
		private bool IsLockingHorizontal()
		{
			// A locked coordinate within 0.01 of zero reads as unlocked, so zero doubles as the
			// "no lock" value and a lock at x = 0 reads as unlocked.
			return Mathf.Abs(this.lockX) >= 0.01f;
		}
		/// <summary>
		/// 縦方向をスクロールロックしているかを返します。
		/// </summary>
		/// <returns><c>true</c>, if locking vertical was ised, <c>false</c> otherwise.</returns>
		private bool IsLockingVertical()
		{
			// Same rule on the y axis.
			return Mathf.Abs(this.lockY) >= 0.01f;
		}
		#endregion

		#region カメラ調整関連
		/// <summary>
		/// カメラの調整値をチェックして、カメラ位置に反映します。
		/// </summary>
		public void CheckCameraAdjustment()
		{
			// Only cameras with isCheckBound take part; the others keep their adjustments
			// unapplied.
			foreach (var cameraInfo in this.cameraList) {
                if (!cameraInfo.isCheckBound) { continue; }
				CheckCameraAdjustment(cameraInfo);
			}
		}

		/// <summary>
		/// カメラの調整値を追加する。すでに存在する場合は加算する。
		/// </summary>
		/// <param name="camera">Camera.</param>
		/// <param name="gobj">GameObject.</param>
		/// <param name="v">Adjustment.</param>
		public void AddCameraAdjustment(Camera camera, GameObject gobj, Vector3 v)
		{
			// Does nothing for a camera that has not been registered. Offsets are keyed per
			// GameObject and summed, e.g. adding (1,0,0) twice for one object stores (2,0,0).
			var index = this.cameraList.FindIndex(info => { return info.camera == camera; });
            if (index < 0) { return; }

            var adjustments = this.cameraList[index].adjustments;
            if (adjustments == null || !adjustments.ContainsKey(gobj)) {
                adjustments[gobj] = v;
            } else {
                adjustments[gobj] += v;
            }
		}

		/// <summary>
		/// カメラの調整値をリストから削除する。削除後は調整が反映されなくなります。
		/// </summary>
		/// <param name="camera">Camera.</param>
		/// <param name="gobj">GameObject.</param>
		public void RemoveCameraAdjustment(Camera camera, GameObject gobj)
		{
            // Unregistered cameras are ignored; once removed, the object's offset no longer feeds
            // into CheckCameraAdjustment.
            var index = this.cameraList.FindIndex(info => { return info.camera == camera; });
            if (index < 0) { return; }

            var adjustments = this.cameraList[index].adjustments;
			adjustments.Remove(gobj);
		}

		/// <summary>
		/// カメラの調整値をチェックして、カメラ位置に反映します。
		/// </summary>
		private void CheckCameraAdjustment(CameraInfo cameraInfo)
		{
			// Every update adds each stored offset to the camera position again, so an offset acts
			// as a push repeated each update until it is removed rather than a one-off move.
			var adjustments = cameraInfo.adjustments;
			if (adjustments == null || adjustments.Count <= 0) {
				return;
			}

			foreach (var pair in adjustments) {
				GameObject gobj = pair.Key;
				Vector3 v = pair.Value;

				// すでに GameObject が存在しない時は無視する
				if (gobj != null) {
					// Unity's overloaded null check treats destroyed objects as null, so offsets
					// of destroyed objects stay in the dictionary but stop moving the camera.
					cameraInfo.camera.transform.position += v;
				}
			}
		}
		#endregion

		#region カメラ境界チェック
		/// <summary>
		/// カメラの境界チェック
		/// </summary>
		public void CheckCameraBound()
		{
			// Clamps each camera with isCheckBound into the current block, allowing passage into
			// enterable next blocks through GetDeltaVector.
			foreach (var cameraInfo in this.cameraList) {
                if (!cameraInfo.isCheckBound) { continue; }
				this.CheckCameraBound(this.currentSceneBlock, cameraInfo.camera);
			}
		}

		/// <summary>
		/// カメラの境界チェック（シーンブロック内に収まるように位置調整する）
		/// </summary>
		private void CheckCameraBound(SceneBlock sceneBlock, Camera camera)
		{
			// The view rect is derived from the configured block size centred on the camera, not
			// from the camera's projection.
			Rect rect = GetCameraBoundRect(camera);
			Vector3 deltaVector = this.GetDeltaVector(sceneBlock, rect);
			camera.transform.position = camera.transform.position + deltaVector;
		}

        /// <summary>
        /// カメラの移動チェック
        /// </summary>
        public void CheckCameraMovement()
        {
            // Applies scroll locks to each camera with isCheckBound; runs after shift, adjustment
            // and smoothing, so it corrects their combined movement.
            foreach (var cameraInfo in this.cameraList) {
                if (!cameraInfo.isCheckBound) { continue; }
                CheckCameraMovement(this.currentSceneBlock, cameraInfo);
            }
        }

        /// <summary>
        /// カメラの移動チェック（ロックした座標にカメラを固定する）
        /// </summary>
		private void CheckCameraMovement(SceneBlock sceneBlock, CameraInfo cameraInfo)
		{
            // diff is the camera's movement since the previous CheckCameraMovement call, including
            // everything the other steps added this update.
            Vector3 cameraPosition = cameraInfo.camera.transform.position;
            Vector3 diff = cameraPosition - cameraInfo.lastPosition;

            // Each block lock cancels only movement toward its side: leftward x for lockLeft,
            // downward y for lockDown, upward y for lockUp, rightward x for lockRight; movement
            // away from a locked side passes through.
            if (diff.x < 0 && sceneBlock.scrollLockInfo.lockLeft) {
                cameraPosition -= new Vector3(diff.x, 0, 0);
            }
            if (diff.y < 0 && sceneBlock.scrollLockInfo.lockDown) {
                cameraPosition -= new Vector3(0, diff.y, 0);
            }
            if (diff.y > 0 && sceneBlock.scrollLockInfo.lockUp) {
                cameraPosition -= new Vector3(0, diff.y, 0);
            }
            if (diff.x > 0 && sceneBlock.scrollLockInfo.lockRight) {
                cameraPosition -= new Vector3(diff.x, 0, 0);
            }

			// Horizontal lock: x is clamped to the span between lockX and lockX+lockA. Example:
			// lockX 10 and lockA 4 give [10, 14]; a camera at x 16 gets dx = 2 and ends at 14.
			if (this.IsLockingHorizontal()) {
                float dx = 0f;
                float dy = 0f;
                float f = lockX;
                float t = lockX + lockA;
                float fx = Mathf.Min(f, t);
                float tx = Mathf.Max(f, t);
                if (cameraPosition.x < fx) {
                    dx = cameraPosition.x - fx;
                } else if (cameraPosition.x > tx) {
                    dx = cameraPosition.x - tx;
                }
                // With an offset set, y above lockO is pulled down by half the excess, eased in
                // over 1.5 seconds of accumulated lockT: p = 1 - lockT/1.5 (clamped by Lerp),
                // factor 1 - p squared. Example: y 4, lockO 2 and lockT 0.75 give p 0.5 and factor
                // 0.75, so dy = 1 x 0.75 = 0.75. A y below lockO is left alone.
                if (lockO != 0) {
                    if (cameraPosition.y < lockO) {
                        dy = 0f;
                    } else if (cameraPosition.y > lockO) {
                        dy = cameraPosition.y - lockO;
                    }
                    dy = dy * 0.5f;
                    lockT += Time.deltaTime;
                    float p = 1f - Mathf.Lerp(0f, 1f, lockT / 1.5f);
                    dy = dy * (1f - p * p);
                }
                cameraPosition -= new Vector3(dx, dy, 0);
			}
			// The vertical lock mirrors the horizontal one: y is clamped to the span between lockY
			// and lockY+lockA, and with an offset set, x beyond lockO is eased back the same way.
			// When both axes are locked with an offset, lockT advances twice per update.
			if (this.IsLockingVertical()) {
                float dx = 0f;
                float dy = 0f;
				float f = this.lockY;
                float t = this.lockY + this.lockA;
                float fy = Mathf.Min(f, t);
                float ty = Mathf.Max(f, t);
                if (cameraPosition.y < fy) {
                    dy = cameraPosition.y - fy;
                } else if (cameraPosition.y > ty) {
                    dy = cameraPosition.y - ty;
                }
                if (lockO != 0) {
                    if (cameraPosition.x < lockO) {
                        dx = 0f;
                    } else if (cameraPosition.x > lockO) {
                        dx = cameraPosition.x - lockO;
                    }
                    dx = dx * 0.5f;
                    lockT += Time.deltaTime;
                    float p = 1f - Mathf.Lerp(0f, 1f, lockT / 1.5f);
                    dx = dx * (1f - p * p);
                }
                cameraPosition -= new Vector3(dx, dy, 0);
			}
            // lastPosition stores the corrected position, so the next update's diff starts from
            // where this step left the camera.
            cameraInfo.camera.transform.position = cameraPosition;
            cameraInfo.lastPosition = cameraPosition;
		}
		#endregion

		#region カメラシフト関連
		/// <summary>
		/// カメラの境界チェックとシフト移動する
		/// </summary>
		public void CheckCameraShift()
		{
            // Runs per camera with isCheckBound, using the current block's shift settings.
            foreach (var cameraInfo in this.cameraList) {
                if (!cameraInfo.isCheckBound) { continue; }
                this.CheckCameraShift(this.currentSceneBlock, cameraInfo);
			}
		}

        /// <summary>
        /// カメラシフトのロックを設定する
        /// </summary>
        public void SetCameraShiftLock(bool isLock)
        {
            // While locked, shift targets stay as they are, so the offset keeps converging to the
            // last chosen target.
            this.isShiftLock = isLock;
        }

		/// <summary>
		/// カメラの境界チェックとシフト移動する
		/// </summary>
		private void CheckCameraShift(SceneBlock sceneBlock, CameraInfo cameraInfo)
		{
            // The block supplies two offsets: target applies while the camera sits inside the
            // block's shift rect, current applies elsewhere.
            Vector3 position = cameraInfo.camera.transform.position;

            Vector2 cur = sceneBlock.cameraShiftInfo.current;
            Vector2 tgt = sceneBlock.cameraShiftInfo.target;
            Rect shiftRect = sceneBlock.GetShiftRect();
            // Targets are re-chosen only when neither the shift lock nor an axis scroll lock is
            // on; Rect.Contains uses the position's x and y.
            if (!this.isShiftLock && !this.IsLocking()) {
                if (shiftRect.Contains(position)) {
                    cameraInfo.shiftTarget = tgt;
                } else {
                    cameraInfo.shiftTarget = cur;
                }
            }

            // Exponential approach toward the target, with cameraShiftSpeed as the fraction of the
            // gap kept; the resulting offset is then added to the camera position on every call.
            Vector3 sc = cameraInfo.shiftCurrent;
            Vector3 st = cameraInfo.shiftTarget;
            cameraInfo.shiftCurrent = st + (sc - st) * cameraShiftSpeed;
            cameraInfo.camera.transform.position += cameraInfo.shiftCurrent;
		}
		#endregion

		#region カメラサイズ調整
		/// <summary>
		/// カメラのサイズ（ズーム）を調整する
		/// </summary>
		public void CheckCameraSize()
		{
            // Runs for every registered camera, regardless of isCheckBound.
            foreach (var i in this.cameraList) {
                CheckCameraSize(i.camera);
            }
		}
        public void CheckCameraSize(Camera camera)
        {
            // Returns without action for a null camera or one without an ICameraSize component.
            // The block aspect is horizontal over vertical, 25 with the default settings.
            if (camera == null) { return; }

            var cameraSize = camera.gameObject.GetComponent(typeof(ICameraSize)) as ICameraSize;

            if (cameraSize == null) { return; }

            var aspectH = this.levelSettings.sceneBlockAspectH;
            var aspectV = this.levelSettings.sceneBlockAspectV;
            var aspect = aspectH / aspectV;

            var width = this.levelSettings.sceneBlockWidth;

            if (Mathf.Abs(aspect - cameraSize.CameraAspect) > 0.001) {
            }
            if (Mathf.Abs(width - cameraSize.CameraWidth) > 0.0001) {
            }
        }
		#endregion

        #region カメラスムーズ関連
        /// <summary>
        /// カメラのスムーズ移動をチェックする
        /// </summary>
		public void CheckCameraSmooth()
		{
            // Only cameras with a smoothing run started by SetCameraSmooth are processed;
            // isCheckBound plays no part here.
            foreach (var cameraInfo in this.cameraList) {
                if (!cameraInfo.isSmoothing) { continue; }
				this.CheckCameraSmooth(cameraInfo);
			}
		}

		/// <summary>
		/// カメラのスムーズ移動を開始する
		/// </summary>
		public void SetCameraSmooth(Camera camera, float smoothTimeMax = 0.5f)
        {
			// Unregistered cameras are ignored, and a call while a run is already active keeps
			// that run's start point and length.
			var index = this.cameraList.FindIndex(i => { return i.camera == camera; });
            if (index < 0) { return; }

            var info = this.cameraList[index];
            if (info.isSmoothing) { return; }

            info.isSmoothing = true;
            // The start point is the camera's position when the run begins; each later update
            // blends from it toward wherever the other steps place the camera.
            info.smoothFrom = camera.transform.position;
            info.smoothTime = 0f;
            info.smoothTimeMax = smoothTimeMax;
        }

        public void CheckCameraSmooth(CameraInfo info)
        {
            // The advance is proportional to the time left, with a floor of 0.0007 so the run
            // always ends. Example with smoothTimeMax 0.5: the first step of 0.0125 gives t =
            // 0.025, so the camera moves 2.5% of the way from smoothFrom to its newly computed
            // position.
            float left = info.smoothTimeMax - info.smoothTime;
            info.smoothTime += Mathf.Max(left * cameraSmoothSpeed, 0.0007f);

            float t = info.smoothTime / info.smoothTimeMax;

            Vector3 from = info.smoothFrom;
            Vector3 to = info.camera.transform.position;
            info.camera.transform.position = Vector3.Lerp(from, to, Mathf.Clamp(t, 0f, 1f));

            // Ends once t reaches 0.999; from then on the camera keeps the position the other
            // steps give it.
            if (t >= 0.999) {
                info.isSmoothing = false;
            }
        }
        #endregion

        #region イベントリスナー登録/削除/呼出
        /// <summary>
        /// イベント発生時のリスナー（コールバック用デリゲート）の登録
        /// </summary>
        public void AddEventListener(Action<EventType, SceneBlock> listener)
        {
            // Listeners combine in registration order; ResetEvents or Unload removes all of them.
            this.eventListeners += listener;
        }

        /// <summary>
        /// イベント発生時のリスナー（コールバック用デリゲート）の削除
        /// </summary>
        public void RemoveEventListener(Action<EventType, SceneBlock> listener)
        {
            this.eventListeners -= listener;
        }

        public void ResetEvents()
        {
            // Drops every listener at once; Unload calls this, so listeners added before an unload
            // are no longer called.
            this.eventListeners = null;
        }

        /// <summary>
        /// イベント：レベルが開始されたとき
        /// </summary>
        public void InvokeOnLevelStarted(SceneBlock sceneBlock = null)
        {
            // Each InvokeOn method follows this pattern: a null argument means the current block,
            // the block's own handler runs before the listeners, and nothing fires when no block
            // is available, e.g. before a load.
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnLevelStarted();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnLevelStarted, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：現在の SceneBlock からカメラがシフトした時 (移動完了)。
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnSceneBlockMoveOut(SceneBlock sceneBlock = null)
        {
            // Same pattern as InvokeOnLevelStarted; SwitchToSceneBlock calls the block's own
            // handler directly instead of this method.
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnSceneBlockMoveOut();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnSceneBlockMoveOut, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：次の SceneBlock へとカメラがシフトした時 (ムービングが完了し次の SceneBlock へ入ったとき)。
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnSceneBlockMoveIn(SceneBlock sceneBlock = null)
        {
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnSceneBlockMoveIn();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnSceneBlockMoveIn, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：SceneBlock のアクティベートが完了した時 (Next により次のブロックがアクティベートされた時)
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnSceneBlockActivate(SceneBlock sceneBlock = null)
        {
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnSceneBlockActivate();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnSceneBlockActivate, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：SceneBlock での Next 指定時 (Next メソッド読出し時)
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnSceneBlockNext(SceneBlock sceneBlock = null)
        {
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnSceneBlockNext();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnSceneBlockNext, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：NotifyMove オブジェクトにカメラが接近した時 (NotifyMoveLeft)
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnNotifyMoveLeft(SceneBlock sceneBlock = null)
        {
            // Called by NotifyMoveLeft on registration and by CheckNotifyMove each time the timer
            // passes NotifyMaxTime; both pass no block, so the event reports the current one.
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnNotifyMoveLeft();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnNotifyMoveLeft, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：NotifyMove オブジェクトにカメラが接近した時 (NotifyMoveRight)
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnNotifyMoveRight(SceneBlock sceneBlock = null)
        {
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnNotifyMoveRight();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnNotifyMoveRight, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：NotifyMove オブジェクトにカメラが接近した時 (NotifyMoveUp)
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnNotifyMoveUp(SceneBlock sceneBlock = null)
        {
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnNotifyMoveUp();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnNotifyMoveUp, sceneBlock);
                }
            }
        }

        /// <summary>
        /// イベント：NotifyMove オブジェクトにカメラが接近した時 (NotifyMoveDown)
        /// </summary>
        /// <param name="sceneBlock">現在の SceneBlock または null</param>
        public void InvokeOnNotifyMoveDown(SceneBlock sceneBlock = null)
        {
            sceneBlock = (sceneBlock == null) ? this.currentSceneBlock : sceneBlock;
            if (sceneBlock != null) {
                sceneBlock.InvokeOnNotifyMoveDown();
                if (this.eventListeners != null) {
                    this.eventListeners(EventType.OnNotifyMoveDown, sceneBlock);
                }
            }
        }
        #endregion

        #region シーンブロック境界チェック/掴み処理/越境利用判定/スクロールロックチェック
        /// <summary>
        /// 指定した矩形が現在のシーンブロック境界に収まるように位置調整するための移動ベクトルを取得する。
        /// </summary>
        /// <returns>The delta vector.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="isAvoidExodus">Is avoid exodus.</param>
        public Vector3 GetDeltaVector(Rect rect, bool isAvoidExodus = false)
        {
            // Public entry that measures rect against the current block.
            return this.GetDeltaVector(this.currentSceneBlock, rect, isAvoidExodus);
        }

        /// <summary>
        /// Returns the shift that moves rect back inside the block, while allowing it into an
        /// enterable next block across a shared edge. The first pass measures overflow per axis
        /// and, when the edge's shared span is shorter than the rect, removes that overflow and
        /// moves the rect. The second pass re-checks the moved rect: where passage holds, it only
        /// stops the rect at the next block's far edge, otherwise at the block edge.
        /// </summary>
        private Vector3 GetDeltaVector(SceneBlock sceneBlock, Rect rect, bool isAvoidExodus = false)
        {
            Vector3 deltaVector = Vector3.zero;

            BorderInfo left = new BorderInfo();
            BorderInfo bottom = new BorderInfo();
            float dx = 0;
            float dy = 0;

            // Example: block x from 0 to 10, rect x from -2 to 8, with no passable left edge: dx =
            // -2, the first pass moves rect to 0 and sets x to 2, and the second pass finds
            // nothing left to fix.
            Rect blockRect = sceneBlock.GetRect();

            // たまに nextSceneBlock から外に出ることがあるので補正処理をしてみる
            if (rect.min.x < blockRect.min.x) {
                left = this.CheckBorderLeft(sceneBlock, rect.height);
                dx = rect.min.x - blockRect.min.x;
            }
            if (rect.max.x > blockRect.max.x) {
                // A right overflow replaces the left result, so on each axis only the later
                // check's answer counts in this pass.
                left = this.CheckBorderRight(sceneBlock, rect.height);
                dx = rect.max.x - blockRect.max.x;
            }
            if (rect.max.y > blockRect.max.y) {
                bottom = this.CheckBorderTop(sceneBlock, rect.width);
                dy = rect.max.y - blockRect.max.y;
            }
            if (rect.min.y < blockRect.min.y) {
                bottom = this.CheckBorderBottom(sceneBlock, rect.width);
                dy = rect.min.y - blockRect.min.y;
            }
            // Passage here needs only the shared edge to be at least as long as the rect; the
            // second pass adds the stricter test that the rect's span lies within it.
            if (!left.canPass) {
                rect.x -= dx;
                deltaVector.x -= dx;
            }
            if (!bottom.canPass) {
                rect.y -= dy;
                deltaVector.y -= dy;
            }

            // Reached with overflow only when the first pass allowed passage on this axis.
            // Example: the next block's left edge is at x -10 and passage holds; rect.min.x -12
            // gives dx = -2 and x grows by 2, stopping at that edge, while rect.min.x -3 gives dx
            // = 0.
            if (rect.min.x < blockRect.min.x) {
                left = this.CheckBorderLeft(sceneBlock, rect);
                if (left.canPass) {
                    dx = 0.0f;
                    if (rect.min.x < left.limit) {
                        dx = rect.min.x - left.limit;
                    }
                } else {
                    dx = rect.min.x - blockRect.min.x;
                }
                deltaVector.x -= dx;
            }
            if (rect.max.x > blockRect.max.x) {
                left = this.CheckBorderRight(sceneBlock, rect);
                if (left.canPass) {
                    dx = 0.0f;
                    if (rect.max.x > left.limit) {
                        dx = rect.max.x - left.limit;
                    }
                } else {
                    dx = rect.max.x - blockRect.max.x;
                }
                deltaVector.x -= dx;
            }
            if (rect.max.y > blockRect.max.y) {
                bottom = this.CheckBorderTop(sceneBlock, rect);
                if (bottom.canPass) {
                    dy = 0.0f;
                    if (rect.max.y > bottom.limit) {
                        dy = rect.max.y - bottom.limit;
                    }
                } else {
                    dy = rect.max.y - blockRect.max.y;
                }
                deltaVector.y -= dy;
            }
            if (rect.min.y < blockRect.min.y) {
                bottom = this.CheckBorderBottom(sceneBlock, rect);
                if (bottom.canPass) {
                    dy = 0.0f;
                    if (rect.min.y < bottom.limit) {
                        dy = rect.min.y - bottom.limit;
                    }
                } else {
                    dy = rect.min.y - blockRect.min.y;
                }
                deltaVector.y -= dy;
            }

            return deltaVector;
        }

        /// <summary>
        /// Adds to the length test the requirement that the rect's vertical span lies inside the
        /// shared edge, widened by BorderMargin; e.g. a shared edge of 2..5 accepts a rect spanning
        /// 2..4.5 but not one spanning 1.5..4.
        /// </summary>
        private BorderInfo CheckBorderLeft(SceneBlock sceneBlock, Rect rect)
        {
            var borderInfo = new BorderInfo();

            borderInfo = this.CheckBorderLeft(sceneBlock, rect.height);
            borderInfo.canPass = borderInfo.canPass && (rect.min.y >= borderInfo.min && rect.max.y <= borderInfo.max);
            return borderInfo;
        }
        /// <summary>
        /// Same as the left version, testing the rect's vertical span.
        /// </summary>
        private BorderInfo CheckBorderRight(SceneBlock sceneBlock, Rect rect)
        {
            var borderInfo = new BorderInfo();

            borderInfo = this.CheckBorderRight(sceneBlock, rect.height);
            borderInfo.canPass = borderInfo.canPass && (rect.min.y >= borderInfo.min && rect.max.y <= borderInfo.max);
            return borderInfo;
        }
        /// <summary>
        /// Top version, testing the rect's horizontal span against the shared edge.
        /// </summary>
        private BorderInfo CheckBorderTop(SceneBlock sceneBlock, Rect rect)
        {
            var borderInfo = new BorderInfo();

            borderInfo = this.CheckBorderTop(sceneBlock, rect.width);
            borderInfo.canPass = borderInfo.canPass && (rect.min.x >= borderInfo.min && rect.max.x <= borderInfo.max);
            return borderInfo;
        }
        /// <summary>
        /// Bottom version, testing the rect's horizontal span against the shared edge.
        /// </summary>
        private BorderInfo CheckBorderBottom(SceneBlock sceneBlock, Rect rect)
        {
            var borderInfo = new BorderInfo();

            borderInfo = this.CheckBorderBottom(sceneBlock, rect.width);
            borderInfo.canPass = borderInfo.canPass && (rect.min.x >= borderInfo.min && rect.max.x <= borderInfo.max);
            return borderInfo;
        }

        /// <summary>
        /// Tries nextSceneBlock, then nextSceneBlockAlt. A link counts only when its block is
        /// enterable (set by Next), active in the hierarchy, and shares an edge at least height
        /// long. The first link that passes wins; with none, the result has canPass false.
        /// </summary>
        private BorderInfo CheckBorderLeft(SceneBlock sceneBlock, float height)
        {
            Rect rect = sceneBlock.GetRect();

            SceneBlock nextSceneBlock = sceneBlock.nextSceneBlock;

            // 次の SceneBlock が指定されており、有効 (Next で enable にしたとき) なら、その境界をチェック
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderLeft(rect, nextRect);
                if (borderInfo.canPass && height <= borderInfo.len) {
                    return borderInfo;
                }
            }
            nextSceneBlock = sceneBlock.nextSceneBlockAlt;
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderLeft(rect, nextRect);
                if (borderInfo.canPass && height <= borderInfo.len) {
                    return borderInfo;
                }
            }

            var info = new BorderInfo();
            info.canPass = false;
            return info;
        }
        /// <summary>
        /// Right-edge version of the check above, with the same order and conditions.
        /// </summary>
        private BorderInfo CheckBorderRight(SceneBlock sceneBlock, float height)
        {
            Rect rect = sceneBlock.GetRect();

            SceneBlock nextSceneBlock = sceneBlock.nextSceneBlock;

            // 次の SceneBlock が指定されており、有効 (Next で enable にしたとき) なら、その境界をチェック
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderRight(rect, nextRect);
                if (borderInfo.canPass && height <= borderInfo.len) {
                    return borderInfo;
                }
            }
            nextSceneBlock = sceneBlock.nextSceneBlockAlt;
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderRight(rect, nextRect);
                if (borderInfo.canPass && height <= borderInfo.len) {
                    return borderInfo;
                }
            }

            var info = new BorderInfo();
            info.canPass = false;
            return info;
        }
        /// <summary>
        /// Top-edge version; the shared edge must be at least width long.
        /// </summary>
        private BorderInfo CheckBorderTop(SceneBlock sceneBlock, float width)
        {
            Rect rect = sceneBlock.GetRect();

            SceneBlock nextSceneBlock = sceneBlock.nextSceneBlock;

            // 次の SceneBlock が指定されており、有効 (Next で enable にしたとき) なら、その境界をチェック
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderTop(rect, nextRect);
                if (borderInfo.canPass && width <= borderInfo.len) {
                    return borderInfo;
                }
            }
            nextSceneBlock = sceneBlock.nextSceneBlockAlt;
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderTop(rect, nextRect);
                if (borderInfo.canPass && width <= borderInfo.len) {
                    return borderInfo;
                }
            }

            var info = new BorderInfo();
            info.canPass = false;
            return info;
        }
        /// <summary>
        /// Bottom-edge version, with the same rules as the top.
        /// </summary>
        private BorderInfo CheckBorderBottom(SceneBlock sceneBlock, float width)
        {
            Rect rect = sceneBlock.GetRect();

            SceneBlock nextSceneBlock = sceneBlock.nextSceneBlock;

            // 次の SceneBlock が指定されており、有効 (Next で enable にしたとき) なら、その境界をチェック
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderBottom(rect, nextRect);
                if (borderInfo.canPass && width <= borderInfo.len) {
                    return borderInfo;
                }
            }
            nextSceneBlock = sceneBlock.nextSceneBlockAlt;
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy) {
                Rect nextRect = nextSceneBlock.GetRect();
                BorderInfo borderInfo = this.CheckBorderBottom(rect, nextRect);
                if (borderInfo.canPass && width <= borderInfo.len) {
                    return borderInfo;
                }
            }

            var info = new BorderInfo();
            info.canPass = false;
            return info;
        }
        /// <summary>
        /// Left-edge adjacency: passes when the current block's left edge lies within the next
        /// block's x span widened by SceneBlockMargin and the two blocks share some y range.
        /// Example: current y 0..5 and next y 2..8 share 2..5 (len 3), stored as 1.999..5.001, with
        /// limit at the next block's left x.
        /// </summary>
        private BorderInfo CheckBorderLeft(Rect rect, Rect nextRect)
        {
            BorderInfo borderInfo = new BorderInfo();

            float min = nextRect.min.x - SceneBlockMargin;
            float max = nextRect.max.x + SceneBlockMargin;
            if (rect.min.x >= min) {
                if (rect.min.x <= max) {
                    borderInfo.min = Mathf.Max(rect.min.y, nextRect.min.y);
                    borderInfo.max = Mathf.Min(rect.max.y, nextRect.max.y);
                    borderInfo.len = Mathf.Max(0.0f, borderInfo.max - borderInfo.min);
                    // A zero-length overlap, such as blocks touching only at a corner, is not
                    // passable.
                    borderInfo.canPass = (borderInfo.len > 0.0f) ? true : false;
                    borderInfo.limit = nextRect.min.x;

                    borderInfo.min -= BorderMargin;
                    borderInfo.max += BorderMargin;

                    return borderInfo;
                }
            }

            borderInfo.canPass = false;
            return borderInfo;
        }
        /// <summary>
        /// Right edge: the same test on the current block's right edge, with limit at the next
        /// block's right x.
        /// </summary>
        private BorderInfo CheckBorderRight(Rect rect, Rect nextRect)
        {
            BorderInfo borderInfo = new BorderInfo();

            float min = nextRect.min.x - SceneBlockMargin;
            float max = nextRect.max.x + SceneBlockMargin;
            if (rect.max.x >= min) {
                if (rect.max.x <= max) {
                    borderInfo.min = Mathf.Max(rect.min.y, nextRect.min.y);
                    borderInfo.max = Mathf.Min(rect.max.y, nextRect.max.y);
                    borderInfo.len = Mathf.Max(0.0f, borderInfo.max - borderInfo.min);
                    borderInfo.canPass = (borderInfo.len > 0.0f) ? true : false;
                    borderInfo.limit = nextRect.max.x;

                    borderInfo.min -= BorderMargin;
                    borderInfo.max += BorderMargin;

                    return borderInfo;
                }
            }

            borderInfo.canPass = false;
            return borderInfo;
        }
        /// <summary>
        /// Top edge: tests the current block's top y against the next block's y span and shares an
        /// x range; limit is the next block's top y.
        /// </summary>
        private BorderInfo CheckBorderTop(Rect rect, Rect nextRect)
        {
            BorderInfo borderInfo = new BorderInfo();

            float min = nextRect.min.y - SceneBlockMargin;
            float max = nextRect.max.y + SceneBlockMargin;
            if (rect.max.y >= min) {
                if (rect.max.y <= max) {
                    borderInfo.min = Mathf.Max(rect.min.x, nextRect.min.x);
                    borderInfo.max = Mathf.Min(rect.max.x, nextRect.max.x);
                    borderInfo.len = Mathf.Max(0.0f, borderInfo.max - borderInfo.min);
                    borderInfo.canPass = (borderInfo.len > 0.0f) ? true : false;
                    borderInfo.limit = nextRect.max.y;

                    borderInfo.min -= BorderMargin;
                    borderInfo.max += BorderMargin;

                    return borderInfo;
                }
            }

            borderInfo.canPass = false;
            return borderInfo;
        }
        /// <summary>
        /// Bottom edge: tests the current block's bottom y; limit is the next block's bottom y.
        /// </summary>
        private BorderInfo CheckBorderBottom(Rect rect, Rect nextRect)
        {
            BorderInfo borderInfo = new BorderInfo();

            float min = nextRect.min.y - SceneBlockMargin;
            float max = nextRect.max.y + SceneBlockMargin;
            if (rect.min.y >= min) {
                if (rect.min.y <= max) {
                    borderInfo.min = Mathf.Max(rect.min.x, nextRect.min.x);
                    borderInfo.max = Mathf.Min(rect.max.x, nextRect.max.x);
                    borderInfo.len = Mathf.Max(0.0f, borderInfo.max - borderInfo.min);
                    borderInfo.canPass = (borderInfo.len > 0.0f) ? true : false;
                    borderInfo.limit = nextRect.min.y;

                    borderInfo.min -= BorderMargin;
                    borderInfo.max += BorderMargin;

                    return borderInfo;
                }
            }

            borderInfo.canPass = false;
            return borderInfo;
        }

        /// <summary>
        /// Result of an edge check: min and max bound the shared edge span widened by BorderMargin,
        /// len is that span's unwidened length, limit is how far a rect may travel along the
        /// crossing axis (the next block's far edge), and canPass tells whether crossing is
        /// allowed. A default instance has canPass false.
        /// </summary>
        public struct BorderInfo
        {
            public float min;
            public float max;
            public float len;
            public bool canPass;
            public float limit;
        }
        #endregion

        #region シーンブロック判定
        /// <summary>
        /// 指定した矩形が指定したシーンブロックの矩形内にあるかどうかを調べる
        /// </summary>
        private bool IsInSceneBlockBound(SceneBlock sceneBlock, Rect rect, bool isCheckRecursively = true, bool isCheckCollide = false, bool isCheckNext = false)
        {
            // Corners with Unity's y-up convention: p00 top-left, p01 top-right, p10 bottom-left,
            // p11 bottom-right.
            var p00 = new Vector2(rect.x,              rect.y+rect.height);
            var p01 = new Vector2(rect.x+rect.width,   rect.y+rect.height);
            var p10 = new Vector2(rect.x,              rect.y);
            var p11 = new Vector2(rect.x+rect.width,   rect.y);

            // isCheckNext skips the block itself and tests only its enterable next blocks.
            Func<SceneBlock, Vector2, bool, bool> checkIn = this.IsInSceneBlockBound;
            if (isCheckNext) {
                checkIn = this.IsInNextSceneBlockBound;
            }

            // isCheckCollide asks whether any corner is inside, i.e. overlap; otherwise all four
            // corners must be inside, each corner judged separately, so with recursion they may
            // land in different blocks of the chain.
            if (isCheckCollide) {
                return checkIn(sceneBlock, p00, isCheckRecursively)
                    || checkIn(sceneBlock, p01, isCheckRecursively)
                    || checkIn(sceneBlock, p10, isCheckRecursively)
                    || checkIn(sceneBlock, p11, isCheckRecursively);
            } else {
                return checkIn(sceneBlock, p00, isCheckRecursively)
                    && checkIn(sceneBlock, p01, isCheckRecursively)
                    && checkIn(sceneBlock, p10, isCheckRecursively)
                    && checkIn(sceneBlock, p11, isCheckRecursively);
            }
        }

        /// <summary>
        /// 指定したポジションが指定したシーンブロックの矩形内にあるかどうかを調べる
        /// </summary>
        private bool IsInSceneBlockBound(SceneBlock sceneBlock, Vector2 position, bool isCheckRecursively = true)
        {
            // With isCheckRecursively, a point outside the block is also accepted inside any
            // enterable, active block reachable through next or nextAlt links, following link
            // after link.
            if (sceneBlock.Contains(position)) {
                return true;
            }
            if (isCheckRecursively && IsInNextSceneBlockBound(sceneBlock, position, isCheckRecursively)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指定したポジションが指定したシーンブロックのネクストの矩形内にあるかどうかを調べる
        /// </summary>
        private bool IsInNextSceneBlockBound(SceneBlock sceneBlock, Vector2 position, bool isCheckRecursively = true)
        {
            // 次の SceneBlock が指定されている場合（消去できない）、ネクストシーンブロック内にいるかどうかのチェック
            SceneBlock nextSceneBlock = sceneBlock.nextSceneBlock;
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy && IsInSceneBlockBound(nextSceneBlock, position, isCheckRecursively)) {
                return true;
            }
            nextSceneBlock = sceneBlock.nextSceneBlockAlt;
            if (nextSceneBlock != null && nextSceneBlock.canEnter && nextSceneBlock.gameObject.activeInHierarchy && IsInSceneBlockBound(nextSceneBlock, position, isCheckRecursively)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 指定した矩形が指定したシーンブロックの次のシーンブロックの矩形内にあるかどうかを調べる
        /// </summary>
        private SceneBlock GetNextSceneBlockEntered(SceneBlock sceneBlock, Rect rect)
        {
            // 次の SceneBlock が指定されている場合（消去できない）、ネクストシーンブロック内にいるかどうかのチェック
            SceneBlock result = null;
            // The rect must fit wholly inside the next block, without following further links.
            // When it fits in both next and nextAlt, nextAlt wins because it is assigned last; the
            // result is null when neither holds it.
            if (sceneBlock.nextSceneBlock != null && sceneBlock.nextSceneBlock.canEnter && sceneBlock.nextSceneBlock.gameObject.activeInHierarchy && IsInSceneBlockBound(sceneBlock.nextSceneBlock, rect, false)) {
                result = sceneBlock.nextSceneBlock;
            }
            if (sceneBlock.nextSceneBlockAlt != null && sceneBlock.nextSceneBlockAlt.canEnter && sceneBlock.nextSceneBlockAlt.gameObject.activeInHierarchy && IsInSceneBlockBound(sceneBlock.nextSceneBlockAlt, rect, false)) {
                result = sceneBlock.nextSceneBlockAlt;
            }
            return result;
        }
        #endregion

        #region 次のシーンブロック/先行処理

        /// <summary>
        /// (API) 次のシーンブロックを開始するよう指定する
        /// </summary>
        /// <param name="isActiveAlt">サブの次方向にシフトする場合は true。メイン位置に対してシフトする場合は false。</param>
        public void Next(bool isActiveAlt = false)
        {
            // Marks the chosen following block enterable and active, fires its Activate handler
            // and the current block's Next handler directly on the blocks, then records state
            // Next; nothing happens when that link is empty.
            if (!isActiveAlt) {
                if (this.currentSceneBlock.nextSceneBlock != null) {
                    this.currentSceneBlock.nextSceneBlock.canEnter = true;
                    this.currentSceneBlock.nextSceneBlock.Activate();
                    this.currentSceneBlock.nextSceneBlock.InvokeOnSceneBlockActivate();
                    this.currentSceneBlock.InvokeOnSceneBlockNext();
                    this.ChangeCurrentSceneBlockState(SceneBlockState.Next);
                }
            } else {
                if (this.currentSceneBlock.nextSceneBlockAlt != null) {
                    this.currentSceneBlock.nextSceneBlockAlt.canEnter = true;
                    this.currentSceneBlock.nextSceneBlockAlt.Activate();
                    this.currentSceneBlock.nextSceneBlockAlt.InvokeOnSceneBlockActivate();
                    this.currentSceneBlock.InvokeOnSceneBlockNext();
                    this.ChangeCurrentSceneBlockState(SceneBlockState.Next);
                }
            }
        }

        /// <summary>
        /// (API) 次のシーンブロックを開始するよう指定する
        /// </summary>
        public void AutoNext()
        {
            // Both flags may be set, in which case both following blocks open and the state ends
            // as Next.
            if (this.currentSceneBlock.autoActivateNext) {
                this.Next(false);
            }
            if (this.currentSceneBlock.autoActivateNextAlt) {
                this.Next(true);
            }
        }

        /// <summary>
        /// (API) カメラが次のシーンブロックに入っていたら、次のシーンブロックに切り替える
        /// </summary>
		public void CheckCameraBoundForNext()
		{
            // Tests every registered camera, including those with isCheckBound false; the first
            // one found wholly inside an enterable next block decides the switch, and the rest are
            // not examined.
            SceneBlock next = null;
            foreach (var cameraInfo in this.cameraList) {
                var nextSceneBlock = this.GetNextSceneBlockEntered(this.currentSceneBlock, cameraInfo.camera);
                if (nextSceneBlock != null) {
                    next = nextSceneBlock;
                    break;
                }
            }
            if (next == null) { return; }

            this.SwitchToSceneBlock(next);
        }

        public void SwitchToSceneBlock(SceneBlock nextSceneBlock)
        {
            SceneBlock currentBlock = this.currentSceneBlock;

            // The block left behind is queued for cleanup, and pending keeps are emptied since
            // they were judged against the previous current block.
            this.destroyCandidates.Add(currentBlock);
            this.destroyPendings.Clear();
            this.currentSceneBlock = nextSceneBlock;

            // MoveOut runs on the old block before MoveIn on the new one, after the current block
            // has already changed; state returns to Active and the new block's auto-next flags are
            // applied.
            currentBlock.InvokeOnSceneBlockMoveOut();
            this.currentSceneBlock.InvokeOnSceneBlockMoveIn();
            this.ChangeCurrentSceneBlockState(SceneBlockState.Active);

            AutoNext();
        }

        private void CheckDestroyCandidates()
        {
            // Each candidate is tested against the current block's rect; walking backward keeps
            // indexes valid when RemoveAt drops an entry.
            Rect rect = this.currentSceneBlock.GetRect();
            for (int i = this.destroyCandidates.Count - 1; i >= 0; --i) {
                var block = this.destroyCandidates[i];
                var recursiveCount = this.DestroyCandidateChildrenRecursively(block.gameObject, rect);
                // A non-zero count means the block still has children; it is visited again next
                // update and deactivated only when no children remain.
                if (recursiveCount > 0) {
                    continue;
                }
                block.gameObject.SetActive(false);
                this.destroyCandidates.RemoveAt(i);
            }
        }

        private int DestroyCandidateChildrenRecursively(GameObject gobj, Rect rect)
        {
            int recursiveCount = 0;
            // Visits one randomly chosen child per call and returns how many children were walked
            // to reach it, victimIndex + 1, which is 0 only when there are no children. Example: 3
            // children and victimIndex 1 walk two children and return 2.
            int victimIndex = UnityEngine.Random.Range(0, gobj.transform.childCount);
            foreach (Transform childObj in gobj.transform) {
                recursiveCount += 1;
                if (recursiveCount == victimIndex + 1) {
                    this.DestroyCandidateObjectsRecursively(childObj.gameObject, rect);
                    break;
                }
            }
            return recursiveCount;
        }

        private int DestroyCandidateObjectsRecursively(GameObject gobj, Rect rect)
        {
            // An object already kept for overlapping the current block is skipped and counted as
            // remaining.
            if (this.destroyPendings.Contains(gobj)) {
                return 1;
            }
            int recursiveCount = 0;
            LevelObjectBase levelObject = gobj.GetComponent<LevelObjectBase>();
            // Objects without their own LevelObjectBase are destroyed outright when no descendant
            // has one; otherwise one random branch below them is processed and the object counts
            // as remaining.
            if (levelObject == null) {
                LevelObjectBase[] childLevelObjectArray = gobj.GetComponentsInChildren<LevelObjectBase>();
                if (childLevelObjectArray == null || childLevelObjectArray.Length <= 0) {
                    GameObject.Destroy(gobj);
                } else {
                    recursiveCount += 1;
                    recursiveCount += this.DestroyCandidateChildrenRecursively(gobj, rect);
                }
                return recursiveCount;
            } else {
                // Level objects are destroyed when they have no renderer, or when none of their
                // renderers' x-y bounds overlap the current block's rect; an overlapping one is
                // kept in destroyPendings. Unity carries out Destroy at the end of the frame, so
                // child counts drop on later updates.
                Component[] components = gobj.GetComponentsInChildren(typeof(Renderer));
                if (components == null || components.Length <= 0) {
                    GameObject.Destroy(gobj);
                    return recursiveCount;
                }
                bool isCollide = false;
                foreach (Component comp in components) {
                    Renderer renderer = comp as Renderer;
                    if (renderer == null) { continue; }

                    var min_x = renderer.bounds.min.x;
                    var min_y = renderer.bounds.min.y;
                    var max_x = renderer.bounds.max.x;
                    var max_y = renderer.bounds.max.y;
                    Rect rect2 = new Rect(min_x, min_y, max_x-min_x, max_y-min_y);
                    isCollide = IsCollide(rect2, rect);
                    if (isCollide) {
                        this.destroyPendings.Add(gobj);
                        recursiveCount += 1;
                        break;
                    }
                }
                if (!isCollide) {
                    GameObject.Destroy(gobj);
                }
            }
            return recursiveCount;
        }

        /// <summary>
        /// (API) 次のシーンブロックへの進入を不可にする (next, nextAlt のどちらにも対応する)。
        /// </summary>
        public void DisableNext()
        {
            // Closes both following links; their blocks stay active, but border passage and the
            // block switch both require canEnter, so cameras can no longer cross into them.
            if (this.currentSceneBlock.nextSceneBlock != null) {
                this.currentSceneBlock.nextSceneBlock.canEnter = false;
            }
            if (this.currentSceneBlock.nextSceneBlockAlt != null) {
                this.currentSceneBlock.nextSceneBlockAlt.canEnter = false;
            }
        }

        /// <summary>
        /// (API) 破棄候補のシーンブロックと保留中のオブジェクトをリセットする
        /// </summary>
        public void ResetNext()
        {
            // Unload calls this.
            destroyCandidates.Clear();
            destroyPendings.Clear();
        }

        private SceneBlock GetNextSceneBlockEntered(SceneBlock sceneBlock, Camera camera)
        {
            // Uses the block-sized view rect centred on the camera.
            return GetNextSceneBlockEntered(sceneBlock, GetCameraBoundRect(camera));
        }
		#endregion

		#region FEEL: NotifyMove
        /// <summary>
        /// 拡張2: カメラがレベルのどの辺にいるのか指標にする
        /// </summary>
        public float GetLevelProgress(Camera camera)
        {
            // Progress is the camera's offset from half a view inside the start, divided by the
            // far end minus a fixed multiple of the view size (1.4 widths or 1.75 heights),
            // clamped to 0..1. Example, horizontal with width 10 and far end 100: camera x 5 gives
            // 0, and x 91 gives 86/86 = 1.
            Rect rect = GetCameraBoundRect(camera);
            float c = 0f;
            switch (this.levelProgressDirection) {
                case LevelProgressDirection.Horizontal:
                    c = (camera.transform.position.x - rect.width * 0.5f) / (this.levelProgressMax - rect.width * 1.4f);
                    break;
                case LevelProgressDirection.Vertical:
                    c = (camera.transform.position.y - rect.height * 0.5f) / (this.levelProgressMax - rect.height * 1.75f);
                    break;
            }
            c = Mathf.Clamp(c, 0f, 1f);
            // Reaching 1 sets the end flag to the opposite of the lock, so while locked it is
            // cleared instead.
            if (c >= 1f) {
                this.isProgressEnd = !this.isLockProgressEnd;
            }
            return c;
        }
        public bool IsProgressEnd() { return this.isProgressEnd; }
        public void SetLockProgressEnd(bool isLock) { this.isLockProgressEnd = isLock; }
        public void ResetProgress() {
            this.isProgressEnd = false;
            this.isLockProgressEnd = false;
        }
        /// <summary>
        /// Takes the largest absolute right edge and top edge over all blocks; the larger one picks
        /// the axis, with ties going to horizontal. Example: edges reaching x 120 and y 20 give
        /// Horizontal with a far end of 120.
        /// </summary>
        private void CalcLevelProgressMax()
        {
            float x = 0f;
            float y = 0f;
            foreach (var sceneBlock in this.sceneBlocks) {
                Rect block = sceneBlock.GetRect();
                x = Mathf.Max(x, Mathf.Abs(block.max.x));
                y = Mathf.Max(y, Mathf.Abs(block.max.y));
            }
            if (x >= y) {
                this.levelProgressMax = x;
                this.levelProgressDirection = LevelProgressDirection.Horizontal;
            } else {
                this.levelProgressMax = y;
                this.levelProgressDirection = LevelProgressDirection.Vertical;
            }
        }
        #endregion

        #region 通知系処理

        /// <summary>
        /// カメラの NotifyMove をチェックする
        /// </summary>
        public void CheckNotifyMove()
        {
            // Runs for every registered camera regardless of isCheckBound, before any camera
            // movement in UpdateSystem.
            foreach (var i in this.cameraList) {
                CheckNotifyMove(i.camera);
            }
        }
        /// <summary>
        /// 通知移動先への位置情報を登録する
        /// </summary>
        /// <param name="camera">カメラ</param>
        /// <param name="position">通知移動先への位置情報</param>
        public void NotifyMoveLeft(Camera camera, Vector3 position)
        {
            // Stores the target, restarts its timer and fires the left event once right away;
            // ignored for cameras not registered. The other three directions work the same way.
            var info = GetNotifyMoveInfo(camera);
            if (info != null) {
                info.left.position = position;
                info.left.notifyTime = 0f;
                InvokeOnNotifyMoveLeft();
            }
        }
        public void NotifyMoveRight(Camera camera, Vector3 position)
        {
            var info = GetNotifyMoveInfo(camera);
            if (info != null) {
                info.right.position = position;
                info.right.notifyTime = 0f;
                InvokeOnNotifyMoveRight();
            }
        }
        public void NotifyMoveUp(Camera camera, Vector3 position)
        {
            var info = GetNotifyMoveInfo(camera);
            if (info != null) {
                info.up.position = position;
                info.up.notifyTime = 0f;
                InvokeOnNotifyMoveUp();
            }
        }
        public void NotifyMoveDown(Camera camera, Vector3 position)
        {
            var info = GetNotifyMoveInfo(camera);
            if (info != null) {
                info.down.position = position;
                info.down.notifyTime = 0f;
                InvokeOnNotifyMoveDown();
            }
        }

        public void ResetNotifyMove()
        {
            // Replaces the map, dropping every camera's targets and timers.
            notifyMoveMap = new Dictionary<Camera, NotifyMoveInfo>();
        }

        /// <summary>
        /// カメラの NotifyMove をチェックする
        /// </summary>
        private void CheckNotifyMove(Camera camera)
        {
            Vector3 pos = camera.transform.position;

            // Distances scale with the block size: 0.25 of a 16-wide block is 4, so the left
            // condition holds while the camera x is above the target x minus 4.
            var hdist = CurrentLevelSettings.SceneBlockWidth * NotifyDistance;
            var vdist = CurrentLevelSettings.SceneBlockHeight * NotifyDistance;

            var info = GetNotifyMoveInfo(camera);
            if (info == null) {
                return;
            }

            // Each direction pairs a condition on the camera position with the event it repeats.
            CheckNotifyMove("left", info.left, delegate
            {
                return pos.x > info.left.position.x - hdist;
            }, delegate
            {
                InvokeOnNotifyMoveLeft();
            });
            CheckNotifyMove("right", info.right, delegate
            {
                return pos.x < info.right.position.x + hdist;
            }, delegate
            {
                InvokeOnNotifyMoveRight();
            });
            CheckNotifyMove("up", info.up, delegate
            {
                return pos.y < info.up.position.y + vdist;
            }, delegate
            {
                InvokeOnNotifyMoveUp();
            });
            CheckNotifyMove("down", info.down, delegate
            {
                return pos.y > info.down.position.y - vdist;
            }, delegate
            {
                InvokeOnNotifyMoveDown();
            });
        }
        private void CheckNotifyMove(string name, NotifyInfo info, Func<bool> predicate, Action action)
        {
            // A target counts as registered only when its position is away from the origin. While
            // registered and the condition holds, the timer accumulates frame time and fires the
            // action each time it exceeds NotifyMaxTime, then restarts; leaving the condition
            // resets it. NotifyInfo is a class, so these timer changes persist in the map.
            if (info.position.magnitude > 0.001f && predicate()) {
                info.notifyTime += Time.deltaTime;
                if (info.notifyTime > NotifyMaxTime) {
                    action();
                    info.notifyTime = 0f;
                }
            } else {
                info.notifyTime = 0f;
            }
        }

        private NotifyMoveInfo GetNotifyMoveInfo(Camera camera)
        {
			// Returns null for cameras not in cameraList, and creates an empty entry on first use
			// for registered ones.
			var index = this.cameraList.FindIndex(i => { return i.camera == camera; });
            if (index < 0) {
                return null;
            }
            NotifyMoveInfo info = null;
            if (notifyMoveMap.ContainsKey(camera)) {
                info = notifyMoveMap[camera];
            } else {
                info = new NotifyMoveInfo();
                notifyMoveMap[camera] = info;
            }
            return info;
        }

        /// <summary>
        /// One NotifyInfo per direction for a single camera.
        /// </summary>
        public class NotifyMoveInfo
        {
            public NotifyInfo left = new NotifyInfo();
            public NotifyInfo right = new NotifyInfo();
            public NotifyInfo up = new NotifyInfo();
            public NotifyInfo down = new NotifyInfo();
        }
        /// <summary>
        /// position is the registered target (zero when none); notifyTime counts seconds spent
        /// within range.
        /// </summary>
        public class NotifyInfo
        {
            public float notifyTime = 0.0f;
            public Vector3 position = Vector3.zero;
        }

        #endregion

        #region ゲームディレクター利用

        /// <summary>
        /// 現在のシーンブロックの状態を取得する
        /// </summary>
        /// <returns>The current scene block state.</returns>
        public SceneBlockState GetCurrentSceneBlockState()
        {
            return this.currentSceneBlockState;
        }

		/// <summary>
		/// 現在のシーンブロックの状態を変更する
		/// </summary>
		/// <param name="state">State.</param>
		protected void ChangeCurrentSceneBlockState(SceneBlockState state)
		{
			this.currentSceneBlockState = state;
		}
		#endregion

		#region ゲームオブジェクト生成処理
		/// <summary>
		/// シーンブロックの中をプレハブ化しておいて実行時にゲームオブジェクトを Unpack する
		/// </summary>
		public static void UnpackSceneBlockChildrenFromPrefab(SceneBlock sceneBlock)
		{
            // Blocks without a contents prefab are left as they are. The instance is parented
            // under the block, and assigning Transform.parent keeps its world position.
            if (sceneBlock.contentsPrefab == null) {
                return;
            }
            var prefab = LoadGameObjectFromPrefab(sceneBlock.contentsPrefab);
			prefab.transform.parent = sceneBlock.gameObject.transform;
		}

		/// <summary>
		/// ルートゲームオブジェクトをプレハブ化しておいて実行時にゲームオブジェクトを Unpack する
		/// （プレハブの最上位が入れ物。）
		/// </summary>
        public static void UnpackRootObjectFromPrefab(GameObject parent, UnityEngine.Object prefab)
		{
            // The prefab's top object is a container whose children are moved under parent; the
            // list is copied first because reparenting changes the child collection being walked.
            // With a null parent, the instance stays where Instantiate placed it.
            var gobj = LoadGameObjectFromPrefab(prefab);

			if (parent != null) {
				foreach (Transform childTransform in gobj.gameObject.transform.Cast<Transform>().ToList()) {
					// 子を展開
					childTransform.transform.parent = parent.transform;
				}
			}
		}

        public static GameObject LoadGameObjectFromPrefab(UnityEngine.Object prefab)
		{
            // The as cast yields null when the instantiated object is not a GameObject.
            return UnityEngine.Object.Instantiate(prefab) as GameObject;
		}

		/// <summary>
		/// シーンに配置されたゲームオブジェクトを SceneBlock の子供に移動する
		/// </summary>
		/// <param name="gobj">SceneBlock の子を探索する際の起点となるゲームオブジェクト</param>
		/// <param name="testPlayGlobals">移動の対象外とするゲームオブジェクト</param>
        public static void MoveChildrenToSceneBlock(GameObject gobj, GameObject[] testPlayGlobals = null)
		{
            // Finds the SceneBlock objects in the scene, computes their overall extent, and sorts
            // them so an object overlapping several blocks goes to the first one in that order.
            // LINQ OrderBy is stable, so the later x sort is primary and the y sort breaks ties.
            SceneBlock[] blocks = UnityEngine.Object.FindObjectsOfType(typeof(SceneBlock)) as SceneBlock[];
            if (blocks == null || blocks.Length <= 0) {
                return;
            }

			float xmin = float.MaxValue;
			float xmax = float.MinValue;
			float ymin = float.MaxValue;
			float ymax = float.MinValue;
            foreach (var block in blocks) {
                Rect r = block.GetRect();
                xmin = (xmin < r.min.x) ? xmin : r.min.x;
                xmax = (xmax > r.max.x) ? xmax : r.max.x;
                ymin = (ymin < r.min.y) ? ymin : r.min.y;
                ymax = (ymax > r.max.y) ? ymax : r.max.y;
            }

            // Sort keys follow the direction the level grows: if it reaches further into negative
            // y (or x), blocks are ordered by their max edge, otherwise by their min edge.
            // Example: blocks spanning x -50..5 are ordered by max.x.
            if (Mathf.Abs(ymin) > Mathf.Abs(ymax)) {
                blocks = blocks.ToList().OrderBy(s => s.GetRect().max.y).ToArray();
            } else {
                blocks = blocks.ToList().OrderBy(s => s.GetRect().min.y).ToArray();
            }
            if (Mathf.Abs(xmin) > Mathf.Abs(xmax)) {
                blocks = blocks.ToList().OrderBy(s => s.GetRect().max.x).ToArray();
            } else {
                blocks = blocks.ToList().OrderBy(s => s.GetRect().min.x).ToArray();
            }

            MoveChildrenToSceneBlockRecursively(gobj, blocks, testPlayGlobals);
		}

        private static void MoveChildrenToSceneBlockRecursively(GameObject gobj, SceneBlock[] sceneBlocks = null, GameObject[] testPlayGlobals = null)
        {
            // Children are collected first because reparenting during a walk over gobj.transform
            // would change the collection; objects listed in testPlayGlobals are left in place
            // along with their subtrees.
            List<GameObject> childGobjList = new List<GameObject>();
            foreach (Transform childTransform in gobj.transform) {
                if (testPlayGlobals != null && testPlayGlobals.Length > 0 && Array.IndexOf(testPlayGlobals, childTransform.gameObject) >= 0 ) {
                    continue;
                }
                childGobjList.Add(childTransform.gameObject);
            }
            // Walks the list backward; objects with a GameUnit are assigned to a block as a whole,
            // and the others are searched deeper.
            for (int i = childGobjList.Count - 1; i >= 0; --i) {
                GameObject childGobj = childGobjList[i];
                GameUnit gameUnit = childGobj.GetComponent<GameUnit>();
                if (gameUnit != null) {
                    MoveGameObjectToSceneBlock(childGobj, sceneBlocks);
                    continue;
                }
                MoveChildrenToSceneBlockRecursively(childGobj, sceneBlocks, testPlayGlobals);
            }
        }

        public static void MoveGameObjectsToSceneBlock(GameObject[] gobjs)
        {
            // Assigns each given object directly, without the block ordering that
            // MoveChildrenToSceneBlock applies.
            SceneBlock[] blocks = UnityEngine.Object.FindObjectsOfType(typeof(SceneBlock)) as SceneBlock[];
            if (blocks == null || blocks.Length <= 0) {
                return;
            }

            foreach (var g in gobjs) {
                MoveGameObjectToSceneBlock(g, blocks);
            }
        }

        private static void MoveGameObjectToSceneBlock(GameObject gobj, SceneBlock[] sceneBlocks)
        {
            LevelObjectBase levelObject = gobj.GetComponent<LevelObjectBase>();

            SceneBlock detectedBlock = null;
            
            // Level objects that ask for graphics-bound packing decide per block themselves, given
            // the block rect and a block-sized rect at the origin. Other objects use the union of
            // their renderer bounds and go to the first block they overlap. SetParent with true
            // keeps world positions.
            if (levelObject != null && levelObject.IsCheckGraphicsBoundsForPack()) {
                Rect camerarect = new Rect();
                camerarect.x = 0;
                camerarect.y = 0;
                camerarect.width = CurrentLevelSettings.SceneBlockWidth;
                camerarect.height = CurrentLevelSettings.SceneBlockHeight;
                foreach (SceneBlock sceneBlock in sceneBlocks) {
                    Rect blockrect = sceneBlock.GetRect();

                    if (levelObject.CheckGraphicsBoundsForPack(blockrect, camerarect)) {
                        gobj.transform.SetParent(sceneBlock.gameObject.transform, true);
                        detectedBlock = sceneBlock;
                        break;
                    }
                }
            } else {
                Rect gc = GetRendererBoundRect(gobj);
                foreach (SceneBlock sceneBlock in sceneBlocks) {
                    Rect sb = sceneBlock.GetRect();
                    // Objects without renderers produce a zero-size rect and are never matched.
                    if (gc.width > 0 && gc.height > 0 && IsCollide(gc, sb)) {
                        gobj.transform.SetParent(sceneBlock.gameObject.transform, true);
                        detectedBlock = sceneBlock;
                        break;
                    }
                }
            }

            // Objects matching no block are detached to the scene root.
            if (detectedBlock == null) {
                gobj.transform.SetParent(null, true);
            }
        }
        #endregion

        #region シーン上のオブジェクトを検索する処理
        /// <summary>
        /// シーン上に配置されている TestLevelSettings を取得する
        /// </summary>
        /// <returns>The test level settings.</returns>
        public static TestLevelSettings[] FindTestLevelSettings()
		{
            var objs = UnityEngine.Object.FindObjectsOfType(typeof(TestLevelSettings));
			return (objs as TestLevelSettings[]);
		}

		/// <summary>
		/// シーン上に配置されている SceneBlock 配列を取得する
		/// </summary>
		/// <returns>The scene blocks.</returns>
		public static SceneBlock[] FindSceneBlocks()
		{
			var objs = UnityEngine.Object.FindObjectsOfType(typeof(SceneBlock));
			return (objs as SceneBlock[]);
		}

		/// <summary>
		/// カメラの映像範囲
		/// </summary>
		/// <returns>Rect.</returns>
		/// <param name="camera">Camera.</param>
        public static Rect GetCameraBoundRect(Camera camera)
		{
			// The view rect is sized by the configured block size rather than the camera's
			// projection, and centred on the camera. Example: a camera at (10, 5) with a 16 by 9
			// block gives x 2..18 and y 0.5..9.5.
			var cameraPosition = camera.transform.position;

			float cameraX = cameraPosition.x;
			float cameraY = cameraPosition.y;

			float blockWidth = CurrentLevelSettings.SceneBlockWidth;
			float blockHeight = CurrentLevelSettings.SceneBlockHeight;

			float x = (cameraX - blockWidth / 2.0f);
			float y = (cameraY - blockHeight / 2.0f);

			return new Rect(x, y, blockWidth, blockHeight);
		}

		/// <summary>
		/// シーン上のオブジェクトの映像範囲
		/// </summary>
		/// <returns>Rect.</returns>
		/// <param name="gobj">Game object.</param>
		private static Rect GetRendererBoundRect(GameObject gobj)
		{
            // Builds the union of all renderer bounds in the object and its children, flattened to
            // x and y; the result is a zero rect when there are no renderers.
            Renderer[] renderers = gobj.GetComponentsInChildren<Renderer>();
            if (renderers == null || renderers.Length <= 0) {
                return new Rect(0,0,0,0);
            }

			float min_x = float.MaxValue;
			float min_y = float.MaxValue;
			float max_x = float.MinValue;
			float max_y = float.MinValue;

            foreach (Renderer renderer in renderers) {
                Bounds bounds = renderer.bounds;

                min_x = (min_x > bounds.min.x) ? bounds.min.x : min_x;
                min_y = (min_y > bounds.min.y) ? bounds.min.y : min_y;
                max_x = (max_x < bounds.max.x) ? bounds.max.x : max_x;
                max_y = (max_y < bounds.max.y) ? bounds.max.y : max_y;
            }

			return new Rect(min_x, min_y, max_x- min_x, max_y - min_y);
		}
		#endregion

		#region 許容誤差付き矩形当たり判定処理
		private static bool IsCollide(Rect a, Rect b)
		{
			// With zero margin, rects that only share an edge do not collide, since the
			// comparisons are strict.
			return IsCollide(a, b, 0.0f);
		}

		private static bool IsCollide(Rect a, Rect b, float margin)
		{
            // The margin extends each rect's max side in the comparison. Example: a with x 0..10
            // and b with x 10..20 fail at margin 0 (10 < 10 is false) but pass with 0.01 (10 <
            // 10.01).
            return a.min.x < (b.max.x + margin) && a.min.y < (b.max.y + margin)
                && b.min.x < (a.max.x + margin) && b.min.y < (a.max.y + margin);
        }
        #endregion
        #region ゲームレベル読み込み処理

        /// <summary>
        /// (API) カレントシーンから読み込む
        /// </summary>
        public bool LoadFromCurrentScene(string levelFlag, string startPointName = null)
        {
            // Returns false without changes when a level is already loaded, and throws when the
            // scene holds no TestLevelSettings.
            if (this.isLoaded) { return false; }

            var settings = FindTestLevelSettings();

            if (settings.Length <= 0) {
                throw new Exception("シーンに TestLevelPlayer コンポーネントが存在しないため、パックを中断しました。");
            }

            // シーンブロックにオブジェクトを移動する
            TestLevelSettings setting = settings[0];
            // Uses the first settings found; its objects are sorted into blocks before its level
            // settings are adopted and then applied in OnLoaded.
            MoveChildrenToSceneBlock(setting.gameObject, setting.globalObjects);

            // パックした情報を具体化する
            this.levelSettings = setting.levelSettings;

            return OnLoaded(levelFlag, null, startPointName);
        }

        /// <summary>
        /// (API) ResourceManager を使用してレベルパックを非同期で読み込んでレベルを開始する
        /// </summary>
        public void LoadFromResourceManagerAsync(string path, string levelFlag, ResourceManager resourceManager, GameObject parent = null, Action<bool> callback = null, string startPointName = null)
        {
            // The callback receives true both when a level is already loaded and on a load error,
            // and false only after OnLoaded succeeds.
            if (this.isLoaded) {
                if (callback != null) { callback(true); }
                return;
            }
            LoadLevelPackAsync(this, path, resourceManager, parent, delegate(bool isError) {
                if (isError) {
                    if (callback != null) { callback(true); }
                    return;
                }
                this.OnLoaded(levelFlag, callback, startPointName);
            }, true, false);
        }

        /// <summary>
        /// Applies the settings first, so block sizes in CurrentLevelSettings are ready for later
        /// steps. It then picks the start block, activates it, fires Activate and MoveIn on it,
        /// opens following blocks, clears camera registrations and computes the progress range.
        /// Returns false, passing true to the callback, when the scene has no SceneBlock.
        /// </summary>
        private bool OnLoaded(string levelFlag, Action<bool> callback = null, string startPointName = null)
        {
            // レベル立ち上げ時の Unity 側設定を行う
            this.levelSettings.Apply();
            
			this.sceneBlocks = UnityEngine.Object.FindObjectsOfType(typeof(SceneBlock)) as SceneBlock[];
			if (this.sceneBlocks == null || this.sceneBlocks.Length <= 0) {
                if (callback != null) { callback(true); }
				return false;
			}

            SceneBlock spBlock = null;

			// The default start is the first block found; a block of Type.Start overrides it, and
			// with several such blocks the last one found wins. Every block is deactivated first,
			// so only the chosen ones become active.
			this.currentSceneBlock = this.sceneBlocks[0];
			foreach (var sceneBlock in this.sceneBlocks) {

                // 遅延実行しているものを含めて、すべて未アクティベートにしておく
                sceneBlock.Deactivate();

                // 開始のシーンブロックを探す
                if (sceneBlock.type == SceneBlock.Type.Start) {
                    this.currentSceneBlock = sceneBlock;
                }

                if (sceneBlock.name == startPointName) {
                    spBlock = sceneBlock;
                }
			}

            bool isNextOpaque     = false;
            bool isNextAltOpaque  = false;

            // A named start point changes the start. When a block links to it and the two do not
            // touch (0.01 margin), play starts at the named block; when they touch, play starts at
            // the linking block and that link is opened right away with Next. With several linking
            // blocks the last one decides, and a named block that no block links to leaves the
            // Type.Start choice.
            if (spBlock != null) {
                foreach (var sceneBlock in this.sceneBlocks) {
                    if (sceneBlock.nextSceneBlock == spBlock) {
                        if (!IsCollide(sceneBlock.GetRect(), spBlock.GetRect(), 0.01f)) {
                            this.currentSceneBlock = spBlock;
                            continue;
                        } else {
                            this.currentSceneBlock = sceneBlock;
                            isNextOpaque = true;
                        }
                    }
                    if (sceneBlock.nextSceneBlockAlt == spBlock) {
                        if (!IsCollide(sceneBlock.GetRect(), spBlock.GetRect(), 0.01f)) {
                            this.currentSceneBlock = spBlock;
                        } else {
                            this.currentSceneBlock = sceneBlock;
                            isNextAltOpaque = true;
                        }
                    }
                }
            }

			this.currentSceneBlock.Activate();
			this.currentSceneBlock.InvokeOnSceneBlockActivate();
			this.currentSceneBlock.InvokeOnSceneBlockMoveIn();
            this.ChangeCurrentSceneBlockState(SceneBlockState.Active);
            // An opened start link takes the place of the block's auto-next flags.
            if (isNextOpaque) {
                this.Next(false);
            } else if (isNextAltOpaque) {
                this.Next(true);
            } else {
			    this.AutoNext();
            }

            // Earlier registrations are dropped; cameras are registered after loading, since
            // RegistCamera reads the current block.
            this.cameraList.Clear();

            SetCameraShiftLock(false);

            CheckCameraSize();

            // レベルの進行度の最大値を計算しておく
            this.CalcLevelProgressMax();

            this.isLoaded = true;
            // isStarted false lets the first UpdateSystem fire OnLevelStarted.
            this.isStarted = false;
            if (callback != null) { callback(false); }
            return true;
        }

        /// <summary>
        /// アンロードを行います。正しくアンロード処理を行うにはこのメソッドを使用してください。
        /// </summary>
        public void Unload()
        {
            // Resets play state: cameras return to x = y = 0 while keeping their z, and
            // registrations, locks, listeners, cleanup queues, notify targets and state are
            // cleared.
            if (this.rootObject != null) {
                GameObject.Destroy(this.rootObject);
            }

            sceneBlocks = null;
            currentSceneBlock = null;

            foreach (var cameraInfo in cameraList) {
                if (cameraInfo.camera == null) { continue; }

                Vector3 position = cameraInfo.camera.transform.position;
                position.x = 0;
                position.y = 0;

                cameraInfo.camera.transform.position = position;
            }
            cameraList.Clear();

            ResetBorderLock();
            ResetEvents();
            ResetNext();
            ResetNotifyMove();

            this.ChangeCurrentSceneBlockState(SceneBlockState.Init);

            this.isLoaded = false;
            this.isStarted = false;
        }
        #endregion

        #region カメラ登録処理
        /// <summary>
        /// カメラ情報
        /// </summary>
        public class CameraInfo
        {
            public Camera camera;
            /// <summary>
            /// Position left by the last CheckCameraMovement, used to measure movement toward
            /// locked sides.
            /// </summary>
            public Vector3 lastPosition;
            /// <summary>
            /// When false, the camera skips the shift, adjustment, movement and bound steps, but
            /// still takes part in notify checks, smoothing and block switching.
            /// </summary>
            public bool isCheckBound;
            public Dictionary<GameObject, Vector3> adjustments = new Dictionary<GameObject, Vector3>();
            /// <summary>
            /// Offset currently applied by the shift step, and the offset it converges to.
            /// </summary>
            public Vector3 shiftCurrent = Vector3.zero;
            public Vector3 shiftTarget  = Vector3.zero;
            /// <summary>
            /// Smoothing run state: start point, elapsed time and total time (see SetCameraSmooth).
            /// </summary>
            public bool isSmoothing;
            public Vector3 smoothFrom;
            public float smoothTime;
            public float smoothTimeMax;
        }

        /// <summary>
        /// 新しいカメラをプレイヤーに登録する
        /// </summary>
        /// <param name="camera">Camera.</param>
        public void RegistCamera(Camera camera, bool isCheckBound = true)
		{
            // Registering a camera twice has no effect; the shift offsets start at the current
            // block's values, so a load must come first.
            foreach (var cameraInfo in this.cameraList) {
				if (cameraInfo.camera == camera) {
					return;
				}
			}
			var info = new CameraInfo();
			info.camera = camera;
			info.isCheckBound = isCheckBound;
			info.lastPosition = camera.transform.position;
			info.shiftCurrent = this.currentSceneBlock.cameraShiftInfo.current;
			info.shiftTarget = this.currentSceneBlock.cameraShiftInfo.target;
            this.cameraList.Add(info);

            CheckCameraSize(camera);
		}

        /// <summary>
        /// カメラを解除する
        /// </summary>
        /// <param name="camera">camera.</param>
        public void UnregistCamera(Camera camera)
        {
            // Removes every entry for the camera, walking backward so RemoveAt keeps indexes
            // valid.
            for (int i = this.cameraList.Count - 1; i >= 0; --i) {
                if (this.cameraList[i].camera == camera) {
                    this.cameraList.RemoveAt(i);
                }
            }

            CheckCameraSize(camera);
        }

        public void SetCheckCameraBound(Camera camera, bool isCheckBound = true)
        {
            // Toggles whether the shift, adjustment, movement and bound steps apply to that
            // camera.
            foreach (var i in this.cameraList) {
                if (i.camera == camera) {
                    i.isCheckBound = isCheckBound;
                }
            }
            CheckCameraSize(camera);
        }
        #endregion

        #region カゲーム続行処理
        /// <summary>
        /// 現在のシーンブロックを取得する
        /// </summary>
        public SceneBlock GetCurrentSceneBlock()
        {
            return this.currentSceneBlock;
        }

        /// <summary>
        /// 次のシーンブロックを取得する
        /// </summary>
        /// <returns></returns>
        public SceneBlock GetNextSceneBlock(bool isAlt=false)
        {
            // Returns the link whether or not its block is enterable or active.
            if (isAlt) {
                return this.currentSceneBlock.nextSceneBlockAlt;
            } else {
                return this.currentSceneBlock.nextSceneBlock;
            }
        }

        /// <summary>
        /// 現在のシーンブロックの境界矩形情報を取得する
        /// </summary>
        /// <returns>矩形情報</returns>
        public Rect GetCurrentSceneBlockRect()
        {
            return this.currentSceneBlock.GetRect();
        }
        #endregion
        /// <summary>
        /// Recorded in currentSceneBlockState for callers that poll GetCurrentSceneBlockState.
        /// </summary>
        public enum SceneBlockState {
            Init,       // 現在アクティブなシーンブロック（最初のシーンブロック）はまだ初期化されていない
            Active,     // 現在アクティブなシーンブロック（最初のシーンブロック）
            Next,       // 次のシーンブロック（とくに最初のブロックで Next() が呼ばれた状態）
        }
        /// <summary>
        /// Passed to listeners together with the block the event concerns.
        /// </summary>
        public enum EventType {
            OnLevelStarted,
            OnSceneBlockMoveOut,
            OnSceneBlockMoveIn,
            OnSceneBlockNext,
            OnSceneBlockActivate,
            OnNotifyMoveLeft,
            OnNotifyMoveRight,
            OnNotifyMoveUp,
            OnNotifyMoveDown,
        }
        /// <summary>
        /// Chosen by CalcLevelProgressMax from the larger extent of the level.
        /// </summary>
        public enum LevelProgressDirection
        {
            Horizontal,
            Vertical,
        }

        #region レベル設定
        /// <summary>
        /// レベル固有の設定値をまとめておく場所。TestLevelSettings から注入する。
        /// </summary>
        [Serializable]
        public class LevelSettings
        {
            public float uiHeightRatio;
            public float sceneBlockResolution = 1f;
            public float sceneBlockWidth = 1f;
            public float sceneBlockAspectH = 25f;
            public float sceneBlockAspectV = 1f;
            public float pixelsPerUnit = 64;
            public float cameraZ = -3f;

            public void Apply()
            {
                // Block height follows from the width and the H/V aspect. Example: width 16 with
                // aspect 16/9 gives height 9, and the defaults give aspect 25 and height 0.04.
                // UnitsPerPixel is the inverse of pixelsPerUnit, 1/64 = 0.015625 by default.
                float aspect = this.sceneBlockAspectH / this.sceneBlockAspectV;
                CurrentLevelSettings.SceneBlockWidth = this.sceneBlockWidth;
                CurrentLevelSettings.SceneBlockHeight = this.sceneBlockWidth / aspect;
                CurrentLevelSettings.SceneBlockAspect = aspect;
                CurrentLevelSettings.SceneBlockResolution = this.sceneBlockResolution;
                CurrentLevelSettings.PixelsPerUnit = this.pixelsPerUnit;
                CurrentLevelSettings.UnitsPerPixel = 1f / this.pixelsPerUnit;
                CurrentLevelSettings.CameraZ = this.cameraZ;
                CurrentLevelSettings.UIHeightRatio = this.uiHeightRatio;
            }
        }
		#endregion
	}
}
