/*
 * Draws an on-screen direction indicator for a VirtualController: four arrow objects built from
 * one prefab, plus an optional stick sprite. All work runs through a TaskManager. InitGameUnit
 * queues initialization, which waits until SetController has supplied a controller, then builds
 * the arrows and registers the per-frame pointer and arrow tasks. Update runs the INITIALIZE queue
 * first and, once it is drained and the unit is not paused, runs the remaining queues in enum
 * order. SetController must come before initialization finishes, since the arrow scale and the
 * offset math read the distances it derives from the controller's parameters and pixels-per-unit.
 */
#region 
using UnityEngine;
using LORBERIA;
using System.Linq;
#endregion

namespace Bom
{
    public class ControllerJoyStickView : Gimmick
    {

        /// <summary>
        /// Indexes of the task manager's queues. Update runs INITIALIZE alone first, then every
        /// index from 1 up to but not including MAX_NUM, so this order is the per-frame order:
        /// pending visibility changes, then the stick, then the arrows.
        /// </summary>
        private enum TASK_TYPE
        {
            INITIALIZE = 0,

            SET_PARAM,

            UPDATE_POINTER,

            UPDATE_ALLOW,

            MAX_NUM
        }

        /// <summary>
        /// Holds the four arrow objects, their Animators and the last on/off state of each
        /// direction, so animations are triggered only when a direction's state changes.
        /// </summary>
        private class AllowParts
        {
            public GameObject up;

            public GameObject down;

            public GameObject left;

            public GameObject right;

            Animator upAnim;

            Animator downAnim;

            Animator leftAnim;

            Animator rightAnim;


            bool inputActiveUp;

            bool inputActiveDown;

            bool inputActiveLeft;

            bool inputActiveRight;

            public SpriteList spriteCache = new SpriteList();


            /// <summary>
            /// Called once all four arrow objects exist. It hides the sprites cached before,
            /// rebuilds the list from the four arrows and looks up each arrow's Animator in its
            /// children; the SetInputActive methods depend on these Animators being set.
            /// </summary>
            public void Cache()
            {
                spriteCache.SetGraphicEnable(false);
                spriteCache.Clear();
                spriteCache.AddSprite(up);
                spriteCache.AddSprite(down);
                spriteCache.AddSprite(left);
                spriteCache.AddSprite(right);

                upAnim = up.GetComponentInChildren<Animator>();
                downAnim = down.GetComponentInChildren<Animator>();
                leftAnim = left.GetComponentInChildren<Animator>();
                rightAnim = right.GetComponentInChildren<Animator>();
            }


            /// <summary>
            /// Plays "on" only when the up arrow goes from inactive to active, and "off" only on
            /// the reverse change, so calling it every frame with the same value does not restart
            /// the animation. The other three directions follow the same rule.
            /// </summary>
            public void SetInputActiveUp(bool active)
            {
                if (!inputActiveUp
                    && active)
                {
                    upAnim.Play("on");
                    inputActiveUp = active;
                }
                else if (inputActiveUp
                        && !active)
                {
                    upAnim.Play("off");
                    inputActiveUp = active;
                }
            }

            public void SetInputActiveDown(bool active)
            {
                if (!inputActiveDown
                    && active)
                {
                    downAnim.Play("on");
                    inputActiveDown = active;
                }
                else if (inputActiveDown
                        && !active)
                {
                    downAnim.Play("off");
                    inputActiveDown = active;
                }
            }

            public void SetInputActiveLeft(bool active)
            {
                if (!inputActiveLeft
                    && active)
                {
                    leftAnim.Play("on");
                    inputActiveLeft = active;
                }
                else if (inputActiveLeft
                        && !active)
                {
                    leftAnim.Play("off");
                    inputActiveLeft = active;
                }
            }

            public void SetInputActiveRight(bool active)
            {
                if (!inputActiveRight
                    && active)
                {
                    rightAnim.Play("on");
                    inputActiveRight = active;
                }
                else if (inputActiveRight
                        && !active)
                {
                    rightAnim.Play("off");
                    inputActiveRight = active;
                }
            }
        }

        /// <summary>
        /// Holds the stick object and, after Cache, a rectangle from GetUtility.GetMaxBounds over
        /// its sprites' bounds and its position; Task_Initialize uses half of that rectangle's
        /// width to size the arrows.
        /// </summary>
        private class StickParts
        {
            public GameObject stick;

            public Rect stickRect;

            public SpriteList spriteCache = new SpriteList();


            public void Cache()
            {
                spriteCache.SetGraphicEnable(false);
                spriteCache.Clear();
                spriteCache.AddSprite(stick);

                var bounds = spriteCache.GetList().Select(i => i.bounds)
                    .ToArray();
                stickRect = GetUtility.GetMaxBounds(bounds, stick.transform.position);
            }
        }

        /// <summary>
        /// Pad distances taken from the controller's parameters. The first two are multiplied by
        /// m_controllerScale, and the World pair are those values divided by the controller's
        /// pixels-per-unit. Example: inputDistance 60, limit 150, scale 1 and 100 pixels per unit
        /// give 0.6 and 1.5 world units.
        /// </summary>
        private class PadParam
        {
            public float inputDistance = 0f;

            public float targetDistanceLimit = 0f;


            public float inputDistanceWorld = 0f;

            public float targetDistanceLimitWorld = 0f;
        }

        AllowParts m_allowParts = null;

        StickParts m_stickParts = null;

        PadParam m_padParam = null;

        /// <summary>
        /// Source of input state, vector and position. It stays null until SetController gets a
        /// non-null controller, and initialization waits for it.
        /// </summary>
        VirtualController m_controller = null;

        /// <summary>
        /// Multiplier for the pad distances, the base distance and the control vector. It keeps its
        /// serialized value unless SetController receives a positive scale.
        /// </summary>
        [SerializeField]
        float m_controllerScale = 1f;

        LORBERIA.TaskManager m_taskManager
            = new LORBERIA.TaskManager(10, 50, 1000);


        /// <summary>
        /// World-unit distance that the arrows' offsets are scaled against and that forms the base
        /// of their size. SetController sets it to 30 pixels converted to world units and scaled,
        /// e.g. 30 / 100 * 1 = 0.3.
        /// </summary>
        float m_baseInputDistance = 1f;

        public ControllerJoyStickView() : base()
        {
        }

        /// <summary>
        /// Loads the arrow prefab and asks PrefabPool to reserve MAX_NUM copies, which is 4 here,
        /// one for each arrow.
        /// </summary>
        public static void CacheData()
        {
            var rm = BomGameEngine.GetInstance()
                .GetResourceManager();
            GameObject obj
                = rm.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControllerJyoyStickViewParts")) as GameObject;
            PrefabPool.ReserveAsync(obj, (int)TASK_TYPE.MAX_NUM);
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void Update()
        {
            base.Update();

            // Initialization runs even while paused. If its task is still queued after running, as
            // when no controller is set yet, the frame ends here and no per-frame task runs.
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
                {
                    return;
                }
            }

            if (IsPause())
            {
                return;
            }


            // Starts at 1 to skip INITIALIZE, which was already handled above.
            for(int i = 1,max = (int)TASK_TYPE.MAX_NUM;i<max;i++)
            {
                m_taskManager.Execute(i);
            }

        }


        /// <summary>
        /// A null controller is ignored and leaves any earlier setup unchanged; a scale of zero or
        /// less keeps the current m_controllerScale. PadParam is rebuilt on each call, so calling
        /// this again after initialization changes the offset math but not the arrow scale already
        /// applied.
        /// </summary>
        public void SetController(VirtualController controller,float controllerScale = 0f)
        {
            if(controller == null)
            {
                return;
            }
            if(0f < controllerScale){
                m_controllerScale = controllerScale;
            }

            m_controller = controller;

            var param = m_controller.GetParam();
            float pixcelPerUnit = m_controller.GetPixcelPerUnit();
            m_padParam = new PadParam();
            m_padParam.inputDistance = param.inputDistance * m_controllerScale;
            m_padParam.targetDistanceLimit = param.targetDistanceLimit * m_controllerScale;
            m_padParam.inputDistanceWorld = m_padParam.inputDistance / pixcelPerUnit;
            m_padParam.targetDistanceLimitWorld = m_padParam.targetDistanceLimit / pixcelPerUnit;

            // A fixed 30 pixels converted to world units, then scaled; with 100 pixels per unit
            // and scale 2 this is 0.6.
            m_baseInputDistance = ((float)30 / m_controller.GetPixcelPerUnit()) * m_controllerScale;

        }

        /// <summary>
        /// Before any parts exist, the request is queued on SET_PARAM and applied by
        /// Task_ViewEnable on a later frame; otherwise it is applied to the cached sprites at once.
        /// </summary>
        public override void SetGraphicsEnable(bool enable)
        {
            if(m_allowParts == null
                && m_stickParts == null)
            {
                m_taskManager.Add((int)TASK_TYPE.SET_PARAM, new LORBERIA.TaskManager.Task(Task_ViewEnable), enable);
                return;
            }

            if(m_allowParts != null){
                m_allowParts.spriteCache.SetGraphicEnable(enable);
            }
            if(m_stickParts != null){
                m_stickParts.spriteCache.SetGraphicEnable(enable);
            }
        }

        public override void InitGameUnit()
        {
            base.InitGameUnit();

            // Initialization is only queued here; it completes on a later Update once a controller
            // is set.
            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, new LORBERIA.TaskManager.Task(Task_Initialize));
        }

        public override void ResetGameUnit()
        {
            base.ResetGameUnit();

            // Clears every queue, including the per-frame tasks added by Task_Initialize and any
            // pending visibility change.
            m_taskManager.RemoveAll();

        }

        /// <summary>
        /// Creates a copy of the prefab under the parent with a zero local position, so it sits on
        /// the parent's origin. A null prefab yields null, and a null parent leaves the copy at the
        /// scene root.
        /// </summary>
        protected GameObject InstantiateChild(GameObject prefab,GameObject parent)
        {
            if(prefab == null)
            {
                return null;
            }

            GameObject obj = GameObject.Instantiate(prefab) as GameObject;
            if(parent != null)
            {
                obj.transform.parent = parent.transform;
            }
            obj.transform.localPosition = Vector3.zero;

            return obj;
        }

        /// <summary>
        /// Controller input vector multiplied by m_controllerScale; Task_UpdateAllow then converts
        /// it to world units.
        /// </summary>
        Vector3 GetControlVector()
        {
            return m_controller.GetInputVector() * m_controllerScale;
        }


        /// <summary>
        /// Returns true at once if already initialized, and false while no controller is set, so
        /// initialization is tried again next frame. Otherwise it builds the arrows, unless they
        /// already exist or the prefab did not load, then queues the arrow and pointer tasks and
        /// marks the unit initialized.
        /// </summary>
        bool Task_Initialize(TaskManager.ID tThis,int nExecNum, float fExecSec,object tParam)
        {
            if(IsInitialized())
            {
                return true;
            }
            if(m_controller == null)
            {
                return false;
            }

            var rm = BomGameEngine.GetInstance()
                .GetResourceManager(); 
            GameObject padViewPrafab = null;

            padViewPrafab
                = rm.LoadAsset(BomType.ASSET_BUNDLES.GIMMICK.GetPrefabPath("ControllerJyoyStickViewParts")) as GameObject;
            if (padViewPrafab != null
                && m_allowParts == null)
            {
                m_allowParts = new AllowParts();
                m_allowParts.right = InstantiateChild(padViewPrafab, GetUnitGraphics2DObject());
                m_allowParts.left = InstantiateChild(padViewPrafab, GetUnitGraphics2DObject());
                m_allowParts.up = InstantiateChild(padViewPrafab, GetUnitGraphics2DObject());
                m_allowParts.down = InstantiateChild(padViewPrafab, GetUnitGraphics2DObject());
                // All four arrows come from one prefab: right keeps the prefab's own orientation,
                // and the others turn 90, 180 and 270 degrees about the z axis.
                m_allowParts.up.transform.localRotation = Quaternion.AngleAxis((float)90, Vector3.forward);
                m_allowParts.left.transform.localRotation = Quaternion.AngleAxis((float)180, Vector3.forward);
                m_allowParts.down.transform.localRotation = Quaternion.AngleAxis((float)270, Vector3.forward);

                // Arrow scale is the base distance plus half the stick width, or plus 0.6 when
                // there is no stick; with a base of 0.3 and no stick, each arrow is scaled by 0.9.
                float scale = m_baseInputDistance;
                if(m_stickParts != null){
                    scale += m_stickParts.stickRect.size.x / 2;
                }else{
                    scale += 0.6f;
                }

                m_allowParts.right.transform.localScale = new Vector3(scale, scale, 1);
                m_allowParts.left.transform.localScale = new Vector3(scale, scale, 1);
                m_allowParts.up.transform.localScale = new Vector3(scale, scale, 1);
                m_allowParts.down.transform.localScale = new Vector3(scale, scale, 1);
                m_allowParts.Cache();
            }


            m_taskManager.Add((int)TASK_TYPE.UPDATE_ALLOW, new LORBERIA.TaskManager.Task(Task_UpdateAllow));
            m_taskManager.Add((int)TASK_TYPE.UPDATE_POINTER, new LORBERIA.TaskManager.Task(Task_UpdatePointer));

            InitializeFinished();
            return true;
        }

        /// <summary>
        /// Moves the stick to the touch point each frame, or back to this view's position when the
        /// input position is exactly zero. It does nothing without stick parts and returns false in
        /// every path.
        /// </summary>
        bool Task_UpdatePointer(TaskManager.ID tThis,int nExecNum, float fExecSec,object tParam)
        {
            if(m_stickParts == null)
            {
                return false;
            }

            Vector3 inputPosition = m_controller.GetInputPosition();

            if(inputPosition == Vector3.zero)
            {
                m_stickParts.stick.transform.position = this.transform.position;
                return false;
            }

            Camera mainCamera = BomGameEngine.GetInstance().GetGameCamera();

            // Converts from screen to world at a depth equal to the camera's negated z, which puts
            // the stick on the world z = 0 plane for a camera looking along +z from a negative z.
            m_stickParts.stick.transform.position = mainCamera.ScreenToWorldPoint(new Vector3(inputPosition.x,inputPosition.y,-mainCamera.transform.position.z));

            return false;
        }
        /// <summary>
        /// Lights the arrow of the current input direction and pushes it outward by how far the
        /// input goes beyond inputDistance, then resets all arrows when there is no input.
        /// </summary>
        bool Task_UpdateAllow(TaskManager.ID tThis,int nExecNum, float fExecSec,object tParam)
        {

            BomController.INPUT_STATE state = (BomController.INPUT_STATE)m_controller.GetInputState();
            Vector2 controlVec = GetControlVector();
            controlVec /= m_controller.GetPixcelPerUnit();

            float limit = m_padParam.targetDistanceLimitWorld;
            float inputDistance = m_padParam.inputDistanceWorld;
            // Maps world input distance to arrow distance: with a base of 0.3 and
            // inputDistanceWorld 0.6, t is 0.5, so every world unit past inputDistance moves the
            // arrow half a unit.
            float t = (m_baseInputDistance / inputDistance);

            // Input past this share of the target limit no longer moves the arrow further.
            float moveRange = 0.9f;

            if(state == BomController.INPUT_STATE.UP)
            {
                // Example with limit 1.5, inputDistance 0.6 and t 0.5: a y of 1.0 gives (1.0 -
                // 0.6) * 0.5 = 0.2. A y of 2.0 is capped at 1.35 and gives 0.375. A y below 0.6
                // gives a negative value, which is clamped to 0 so the arrow never moves inward.
                float offset = Mathf.Min(controlVec.y, limit*moveRange) - inputDistance;
                offset *= t;
                if(offset < 0f)
                {
                    offset = 0f;
                }
                m_allowParts.left.transform.localPosition = Vector3.zero;
                m_allowParts.right.transform.localPosition = Vector3.zero;
                m_allowParts.up.transform.localPosition = new Vector3(0f,offset,0f);
                m_allowParts.down.transform.localPosition = Vector3.zero;


                m_allowParts.SetInputActiveLeft(false);
                m_allowParts.SetInputActiveRight(false);
                m_allowParts.SetInputActiveUp(true);
                m_allowParts.SetInputActiveDown(false);

            }
            else if(state == BomController.INPUT_STATE.DOWN)
            {
                // Mirrors UP: the input is capped at -1.35 for a limit of 1.5, inputDistance is
                // added back, and any positive result is clamped to 0, so the down arrow only
                // moves toward negative y.
                float offset = Mathf.Max(controlVec.y, -limit * moveRange) + inputDistance;
                offset *= t;
                if(0f < offset)
                {
                    offset = 0f;
                }

                m_allowParts.left.transform.localPosition = Vector3.zero;
                m_allowParts.right.transform.localPosition = Vector3.zero;
                m_allowParts.up.transform.localPosition = Vector3.zero;
                m_allowParts.down.transform.localPosition = new Vector3(0f,offset,0f);


                m_allowParts.SetInputActiveLeft(false);
                m_allowParts.SetInputActiveRight(false);
                m_allowParts.SetInputActiveUp(false);
                m_allowParts.SetInputActiveDown(true);
            }
            else if(state == BomController.INPUT_STATE.RIGHT)
            {
                // Same computation as UP, on the x axis for the right arrow.
                float offset = Mathf.Min(controlVec.x, limit * moveRange) - inputDistance;
                offset *= t;
                if(offset < 0f)
                {
                    offset = 0f;
                }
                m_allowParts.left.transform.localPosition = Vector3.zero;
                m_allowParts.right.transform.localPosition = new Vector3(offset,0,0);
                m_allowParts.up.transform.localPosition = Vector3.zero;
                m_allowParts.down.transform.localPosition = Vector3.zero;

                m_allowParts.SetInputActiveLeft(false);
                m_allowParts.SetInputActiveRight(true);
                m_allowParts.SetInputActiveUp(false);
                m_allowParts.SetInputActiveDown(false);
            }
            else if(state == BomController.INPUT_STATE.LEFT)
            {
                // Same computation as DOWN, on the x axis, moving the left arrow only toward
                // negative x.
                float offset = Mathf.Max(controlVec.x, -limit * moveRange) + inputDistance;
                offset *= t;
                if(0f < offset)
                {
                    offset = 0f;
                }

                m_allowParts.left.transform.localPosition = new Vector3(offset,0f,0f);
                m_allowParts.right.transform.localPosition = Vector3.zero;
                m_allowParts.up.transform.localPosition = Vector3.zero;
                m_allowParts.down.transform.localPosition = Vector3.zero;

                m_allowParts.SetInputActiveLeft(true);
                m_allowParts.SetInputActiveRight(false);
                m_allowParts.SetInputActiveUp(false);
                m_allowParts.SetInputActiveDown(false);
            }

            // Checked after the direction branches so it overrides them: a zero control vector or
            // the NONE state returns every arrow to its origin and turns all of them off.
            if(controlVec == Vector2.zero
               || state == BomController.INPUT_STATE.NONE)
            {
                m_allowParts.left.transform.localPosition = Vector3.zero;
                m_allowParts.right.transform.localPosition = Vector3.zero;
                m_allowParts.up.transform.localPosition = Vector3.zero;
                m_allowParts.down.transform.localPosition = Vector3.zero;

                m_allowParts.SetInputActiveLeft(false);
                m_allowParts.SetInputActiveRight(false);
                m_allowParts.SetInputActiveUp(false);
                m_allowParts.SetInputActiveDown(false);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Applies a queued visibility value, where a null parameter means hide. It returns true,
        /// unlike the per-frame tasks.
        /// </summary>
        bool Task_ViewEnable(TaskManager.ID tThis,int nExecNum,float fExecSec,object tParam)
        {
            bool enable = false;
            if(tParam != null)
            {
                enable = (bool)tParam;
            }
            if(m_allowParts != null)
            {
                m_allowParts.spriteCache.SetGraphicEnable(enable);
            }
            if(m_stickParts != null)
            {
                m_stickParts.spriteCache.SetGraphicEnable(enable);
            }

            return true;
        }
        /// <summary>
        /// Moves the stick to a world position passed as a boxed Vector3, and skips when there is
        /// no parameter or no stick. A parameter of another type would fail the unboxing cast.
        /// </summary>
        bool Task_SetPointerPosition(TaskManager.ID tThis,int nExecNum,float fExecSec,object tParam)
        {

            if(tParam == null
               || m_stickParts == null)
            {
                return true;
            }

            Vector3 position
                = (Vector3)tParam;
            m_stickParts.stick.transform.position = position;

            return true;
        }
        /// <summary>
        /// Same as Task_SetPointerPosition, but sets the stick's local position.
        /// </summary>
        bool Task_SetPointerLocalPosition(TaskManager.ID tThis,int nExecNum,float fExecSec,object tParam)
        {

            if(tParam == null
               || m_stickParts == null)
            {
                return true;
            }

            Vector3 position
                = (Vector3)tParam;
            m_stickParts.stick.transform.localPosition = position;

            return true;
        }
    }
}
