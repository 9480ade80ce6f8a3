/*
 * Draws a light-shaped hole in a dark overlay by putting a quad under the unit's 2D graphics
 * object, giving it a hole shader picked by light shape, and feeding strength, size and glow size
 * into that shader's material. All work runs through a TaskManager indexed by TASK_TYPE. Update
 * runs only the INITIALIZE slot until it is empty. After that, when not paused, it runs the
 * strength animation, scale animation and parameter update slots in that order. Task_Initialize
 * waits for the common work object and then queues a repeating parameter update, so values changed
 * by the setters and animations reach the material on later frames. ResetGameUnit restores the
 * values captured in Awake and queues initialization again.
 */
using UnityEngine;
using System.Xml.Serialization;
 
using LORBERIA;

namespace Bom
{
    public class DarkScreenLight : UnitEffect
    {
        // タスクタイプ.
        private enum TASK_TYPE
        {
            INITIALIZE = 0,       // 初期化.
            STRENGTH_ANIM,        // 明るさアニメーション.
            SCALE_ANIM,           // 倍率アニメーション.
            UPDATE_PARAM,         // パラメーター更新.
 
            MAX_NUM,           // 最大数.
        };
 
        // ライトの種類.
        public enum LIGHT_TYPE
        {
            NON = 0,
            CIRCLE,        // 円.
            BOX,           // 箱.
        };
 
        // ライトデータ.
        public struct LightData
        {
            public GameObject obj;
            public Renderer renderer;
            public Mesh mesh;
 
            // コンストラクタ.
            public LightData(GameObject o, Shader shader)
            {
                obj = o;
 
                renderer = obj.GetComponent<Renderer>();
                if (renderer == null)
                {
                }
 
                if (shader == null)
                {
                }
                // Renderer.material gives this renderer its own material instance, so the shader
                // swap and the later SetFloat calls do not touch other objects that share the
                // material.
                renderer.material.shader = shader;
 
                MeshFilter renderTexture = obj.GetComponent<MeshFilter>();
                if (renderTexture != null && renderTexture.mesh == null)
                {
                }
                mesh = renderTexture.mesh;
 
                renderer.enabled = false;
            }
        };
 
        /// <summary>
        /// Serializable group of the same light settings. Copy takes all six fields from another
        /// Param.
        /// </summary>
        [System.Serializable]
        public class Param
        {
            public float strength = 1.0f;   // 発光の強さ.
            public float size = 0.6f;       // 光の大きさ.
            public float glowSize = 0.4f;   // グロー効果の光の大きさ.
            public float scale = 3f;        // 光の直径.
            public float deleteAnimTime;    // 消える時の時間.
            public LIGHT_TYPE lightType;    // ライトの形状.
 
            public void Copy(Param copy)
            {
                strength = copy.strength;
                scale = copy.scale;
                size = copy.size;
                glowSize = copy.glowSize;
                deleteAnimTime = copy.deleteAnimTime;
                lightType = copy.lightType;
            }
        };

        // 明るさアニメーションパラメーター.
        private struct StrengthAnimParam
        {
            public float strength;        // 目標の明るさ.
            public float time;            // かかる時間.
            public bool animFinishDelete; // アニメーション後に削除するかどうか.
 
            public StrengthAnimParam(float pow, float t, bool del) { strength = pow; time = t; animFinishDelete = del; }
        }
        // 倍率アニメーションパラメーター.
        private struct ScaleAnimParam
        {
            public Vector2 scale;         // 目標の倍率.
            public float time;            // かかる時間.
            public bool animFinishDelete; // アニメーション後に削除するかどうか.
 
            public ScaleAnimParam(Vector2 s, float t, bool del) { scale = s; time = t; animFinishDelete = del; }
        }
 
        /// <summary>
        /// Inspector values used at start. Awake snapshots them into m_initData so ResetGameUnit
        /// can undo runtime changes made through the setters or animations.
        /// </summary>
        [SerializeField]
        private float m_strength = 1.0f;        // 発光の強さ.
        [SerializeField]
        private float m_size = 0.6f;            // 光の大きさ.
        [SerializeField]
        private float m_glowSize = 0.4f;        // グロー効果の光の大きさ.
        [SerializeField]
        private LIGHT_TYPE m_lightType = LIGHT_TYPE.CIRCLE; // ライトの形状.
 
        /// <summary>
        /// Quad created once in Awake. Every LightData from CreateLightData wraps this same object,
        /// so changing the light type only swaps the shader on it.
        /// </summary>
        private GameObject m_effectObject;                          // エフェクト用オブジェクト.
        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);      // 処理タスク.
        private LightData m_lightData = new LightData();            // ライトデータ.
        private InitData m_initData = new InitData();
 
        // インスタンス採取.
        public static void CacheLoad(int num)
        {
            var resourceManager = BomGameEngine.GetInstance().GetResourceManager();
            // キャッシュ取得.
            var prefab = resourceManager.LoadAsset(BomType.ASSET_BUNDLES.EFFECT.GetPrefabPath("DarkScreenLight"), null) as GameObject;
 
            PrefabPool.ReserveAsync(prefab, num);
        }
 
        /// 目覚
        protected override void Awake()
        {
            base.Awake();
 
            // Taken before anything below can change the serialized fields, so these are the
            // inspector values.
            m_initData = new InitData(m_strength, m_size, m_glowSize, m_lightType);
 
            // Parenting at local origin makes the quad follow the unit's 2D graphics.
            m_effectObject = GameObject.CreatePrimitive(PrimitiveType.Quad);
            GameObject graphics = GetUnitGraphics2DObject();
            m_effectObject.transform.parent = graphics.transform;
            m_effectObject.transform.localPosition = Vector3.zero;
 
            // For CIRCLE with its shader found, obj is non-null and the inspector values are
            // written to the material at once. For NON or a missing shader, obj stays null and the
            // write is skipped.
            m_lightData = CreateLightData(m_lightType);
            if (m_lightData.obj != null)
            {
                SetSize(m_size);
                SetGlowSize(m_glowSize);
                UpdateParam();
            }
 
            // 初期化を行う.
            m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
        }
 
        /// 毎Frame更新.
        protected override void Update()
        {
            base.Update();
 
            // While initialization is queued, only it runs and the rest of the frame is skipped,
            // so no animation or parameter task runs before the unit is initialized.
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Execute((int)TASK_TYPE.INITIALIZE);
                return;
            }
 
            if (IsPause())
            {
                return;
            }
 
            // Slots run in enum order, so a strength change made by the animation task this frame
            // is written to the material by UPDATE_PARAM in the same frame.
            for (int i = (int)TASK_TYPE.STRENGTH_ANIM; i < (int)TASK_TYPE.MAX_NUM; i++)
            {
                m_taskManager.Execute((int)i);
            }
        }
 
        /// ユニットの初期化を行う.
        public override void ResetGameUnit()
        {
            base.ResetGameUnit();
 
            // パラメータ反映.
            m_strength = m_initData.strength;
            m_size = m_initData.size;
            m_glowSize = m_initData.glowSize;

            SetLightType(m_initData.lightType);
 
            // Drops running animations and the repeating parameter update. The re-queued
            // Task_Initialize is what adds UPDATE_PARAM again.
            m_taskManager.RemoveAll();
            if (m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE))
            {
                m_taskManager.Add((int)TASK_TYPE.INITIALIZE, Task_Initialize);
            }
        }
 
        /// 消滅処理.
        public override void DestroyUnitGameObject()
        {
            Destroy(gameObject);
        }
 
        /// ライトの形状をセットする.
        public void SetLightType(LIGHT_TYPE type)
        {
            // Rebuilding only on change avoids reassigning the shader. The new LightData still
            // wraps the same m_effectObject.
            if (m_lightType != type)
            {
                m_lightData = CreateLightData(type);
            }
            m_lightType = type;
        }
        /// 大きさをセットする.
        public void SetSize(float size)
        {
            m_size = size;
        }
        /// グロー効果の大きさをセットする.
        public void SetGlowSize(float size)
        {
            m_glowSize = size;
        }
        /// 明るさをセットする.
        public void SetStrength(float strength)
        {
            m_strength = strength;
        }
        /// ライトのデータを取得する.
        public LightData GetLightData()
        {
            return m_lightData;
        }
        /// ライトが使用できるかどうか.
        public bool IsLightEnable()
        {
            // True only when the component is enabled, light data exists (a shader was found) and
            // initialization is no longer queued.
            return enabled == true && m_lightData.obj != null && m_taskManager.IsEmpty((int)TASK_TYPE.INITIALIZE) == true;
        }
        /// 明るさアニメーションを開始.
        public void StartStrengthAnimation(float targetStrength, float time, bool animFinishDelete)
        {
            // A request made while a strength animation is running is dropped, not queued. The
            // running animation keeps its own target and time.
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.STRENGTH_ANIM)){
                return;
            }
            m_taskManager.Add((int)TASK_TYPE.STRENGTH_ANIM, Task_StrengthAnimation, new StrengthAnimParam(targetStrength, time, animFinishDelete));
        }
        /// 倍率アニメーションを開始.
        public void StartScaleAnimation(Vector2 scale, float time, bool animFinishDelete)
        {
            if (!m_taskManager.IsEmpty((int)TASK_TYPE.SCALE_ANIM)){
                return;
            }
            m_taskManager.Add((int)TASK_TYPE.SCALE_ANIM, Task_ScaleAnimation, new ScaleAnimParam(scale, time, animFinishDelete));
        }
        /// アニメーションしているかどうか.
        public bool IsAnimationed()
        {
            // Because flag is false, each comparison is true when that slot is not empty, so the
            // result is true while either animation is queued.
            bool flag = false;
            return (m_taskManager.IsEmpty((int)TASK_TYPE.STRENGTH_ANIM) == flag || m_taskManager.IsEmpty((int)TASK_TYPE.SCALE_ANIM) == flag);
        }
 
        /// ライトデータを作成する.
        protected LightData CreateLightData(LIGHT_TYPE type)
        {
            Shader shader = null;
            switch (type)
            {
                case LIGHT_TYPE.CIRCLE:
                    shader = Shader.Find("Bom/CircleHole"); break;
                case LIGHT_TYPE.BOX:
                    shader = Shader.Find("Bom/BoxHole"); break;
                case LIGHT_TYPE.NON:
                    break;
                default:
                    shader = Shader.Find("Bom/CircleHole"); break;
            }
            if (shader == null)
            {
                return new LightData();
            }
 
            return new LightData( m_effectObject, shader);
        }
 
        // パラメーターを更新する.
        private void UpdateParam()
        {
            if (m_lightData.renderer == null)
            {
                return;
            }
            // These property names must match the ones declared in the hole shaders, or the values
            // have no visible effect.
            m_lightData.renderer.material.SetFloat("_Strength", m_strength);
            m_lightData.renderer.material.SetFloat("_Size", m_size);
            m_lightData.renderer.material.SetFloat("_GlowSize", m_glowSize);
            m_lightData.renderer.enabled = false;
        }
 
        // 初期化.
        private bool Task_Initialize(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Returning true ends the task and returning false keeps it for the next frame. An
            // already-initialized unit ends here without queuing UPDATE_PARAM.
            if (IsInitialized() == true)
            {
                return true;
            }
 
            // Without the common work object the task retries every frame, and Update keeps
            // skipping all other slots meanwhile.
            CommonWork commonWork = BomGameEngine.GetCommonWork();
            if (commonWork == null)
            {
                return false;
            }
 
            // パラメーター更新.
            m_taskManager.Add((int)TASK_TYPE.UPDATE_PARAM, Task_UpdateParam);
 
            InitializeFinished();
            return true;
        }
        // パラメーター更新.
        private bool Task_UpdateParam(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            // Always returns false, so this task never finishes on its own and refreshes the
            // material every unpaused frame until RemoveAll clears it.
            UpdateParam();
            return false;
        }
        // 明るさアニメーション.
        private bool Task_StrengthAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (tParam == null)
            {
                return true;
            }
            StrengthAnimParam animParam = (StrengthAnimParam)tParam;
            // On the first run the current strength is saved in the task's local data. Later
            // frames ease from that fixed start instead of from the value changed on the previous
            // frame.
            if (nExecNum == 1){
                // 初期値を登録.
                m_taskManager.SetLocalData(tThis, m_strength);
            }
            float bSize = (float)m_taskManager.GetLocalData(tThis);
 
            // Fraction of the requested time that has elapsed. Once it reaches 1 the value snaps
            // to the target, so the final value is exact whatever the frame timing.
            float percentage = fExecSec / animParam.time;
            if (1.0f <= percentage)
            {
                SetStrength(animParam.strength);
                if (animParam.animFinishDelete)
                {
                    // With animFinishDelete the whole GameObject is destroyed once the target is
                    // reached.
                    DestroyUnitGameObject();
                }
                return true;
            }
 
            // Eases by the sine of percentage times Math2D.R_PI_H. With start 1.0 and target 0.0,
            // nextSize is 1 - sin, falling as sin rises.
            float sin = Mathf.Sin(percentage * Math2D.R_PI_H);
            float nextSize = bSize + (animParam.strength - bSize) * sin;
            SetStrength(nextSize);
 
            return false;
        }
        // 倍率アニメーション.
        private bool Task_ScaleAnimation(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (tParam == null)
            {
                return true;
            }
            ScaleAnimParam animParam = (ScaleAnimParam)tParam;
            if (nExecNum == 1 ){
                // 初期値を登録.
                m_taskManager.SetLocalData(tThis, (Vector2)transform.localScale);
            }
            Vector2 bScale = (Vector2)m_taskManager.GetLocalData(tThis);
 
            float percentage = fExecSec / animParam.time;
            if (1.0f <= percentage)
            {
                transform.localScale = (Vector3)animParam.scale;
                if (animParam.animFinishDelete)
                {
                    DestroyUnitGameObject();
                }
                return true;
            }
 
            float sin = Mathf.Sin(percentage * Math2D.R_PI_H);
            // Each axis moves from the saved scale toward the target by the same sine factor used
            // for strength.
            transform.localScale = (Vector3)bScale + ((Vector3)animParam.scale - (Vector3)bScale) * sin;
 
            return false;
        }
 

        /// 初期値用パラメータ.
        private struct InitData
        {
            public float strength;        // 初期値用明るさ.
            public float size;            // 初期値用光の大きさ.
            public float glowSize;        // 初期値用グロー効果の光の大きさ.
            public LIGHT_TYPE lightType;  // 初期値用ライトの形状.

            public InitData(float st, float s, float gl, LIGHT_TYPE t) { strength = st; size = s; glowSize = gl; lightType = t; }
        }
    };
}
