/*
 * Virtual joystick that turns a drag into a direction state: the full circle is split into
 * partsNum sectors numbered from 1, with 0 written while idle. A TaskManager runs a two-state
 * machine in the STATE category, where Task_Neutral waits for a touch and adds Task_Inputing, and
 * Task_Inputing adds Task_Neutral again on release or when the drag returns inside inputDistance.
 * OnInputStateUpdate executes each task category once per update and returns m_nowInputState. The
 * controller is placed at the touch position only while Task_Neutral is the STATE task.
 */
using UnityEngine;

namespace LORBERIA
{
    public class VirtualFixJoystick : VirtualController
    {
        private enum TASK_TYPE
        {
            STATE, INPUT, MAX_NUM
        }

        public class JoystickParam : VirtualController.Param
        {
            public JoystickParam(int partsNum, float inputDistance, float targetDistanceLimit)
                : base(partsNum, inputDistance, targetDistanceLimit)
            {
            }
        }

        private int m_nowInputState;

        private TaskManager m_taskManager = new TaskManager(10, 50, 1000);

        public VirtualFixJoystick(Camera cam, GameObject targetObj, Rect controllerArea)
            : base(cam, targetObj, controllerArea)
        {
            // The machine must start in Task_Neutral; Reset clears all tasks and reinstalls it for
            // the same reason.
            m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Neutral));
        }

        public override void Reset()
        {
            base.Reset();
            m_taskManager.RemoveAll();
            m_taskManager.Add((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Neutral));
        }

        protected override Vector2 OnPositionUpdate()
        {
            Vector2 vector = base.OnPositionUpdate();
            // A zero vector from the base class passes straight through without moving the
            // controller.
            if (vector == Vector2.zero)
            {
                return vector;
            }

            // Only while idle does the controller jump to the touch point, so a new touch sets the
            // stick centre and a drag leaves it in place.
            if (m_taskManager.IsTaskType((int)TASK_TYPE.STATE, new TaskManager.Task(Task_Neutral)))
            {
                SetControllerPosition(vector);
            }

            return vector;
        }

        protected override int OnInputStateUpdate(Vector2 pos, Vector2 vector)
        {
            // STATE (0) is executed before INPUT (1) in each update.
            int num = (int)TASK_TYPE.MAX_NUM;
            for (int i = 0; i < num; i++)
            {
                m_taskManager.Execute(i, true);
            }

            return m_nowInputState;
        }

        private bool Task_Neutral(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            m_nowInputState = 0;

            if (!IsTouched())
            {
                return false;
            }

            m_taskManager.Add((int)TASK_TYPE.STATE, Task_Inputing);
            return true;
        }

        private bool Task_Inputing(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            if (!IsTouched())
            {
                m_taskManager.Add((int)TASK_TYPE.STATE, Task_Neutral);
                return true;
            }

            Vector2 vec = GetInputVector();
            float dist = Math2D.Magnitude(vec);

            // Inside the dead zone the machine goes back to neutral only if a direction is
            // currently reported; otherwise nothing changes.
            if (dist < m_param.inputDistance)
            {
                if (m_nowInputState != (int)INPUT.NEUTRAL)
                {
                    m_taskManager.Add((int)TASK_TYPE.STATE, Task_Neutral);
                    return true;
                }

                return false;
            }

            float angle = Math2D.ConvertAngleRangePI2(Math2D.GetAngle(vec));

            // Adding half a sector shifts the boundaries so a direction on a multiple of
            // partsAngle sits mid-sector. Measured in sectors, an angle of 1.6 becomes 2.1,
            // truncates to 2 and gives state 3; the +1 keeps 0 free for neutral.
            float partsAngle = Math2D.A_PI_2 / m_param.partsNum;
            float divAngle = Math2D.FilterAngle(angle + partsAngle / 2.0f) / partsAngle;
            int inputState = (int)divAngle + 1;

            if (m_nowInputState != inputState)
            {
                // divAngle is a zero-based sector position and the state is one-based, so sub
                // measures how far the drag has passed the current state's upper edge. From state
                // 3, divAngle 3.1 gives state 4 but |sub| is 0.1, so the change waits until 3.15;
                // with partsNum 8, state 8 to divAngle 0.05 gives |sub| 7.95, above 7.85, and is
                // held as well.
                float sub = divAngle - m_nowInputState;
                const float subFilter = 0.15f;

                if ((m_nowInputState == (int)INPUT.NEUTRAL) ||
                    ((subFilter < Mathf.Abs(sub)) && Mathf.Abs(sub) < (m_param.partsNum - subFilter)))
                {
                    // The task's local data records the last state it applied; a state equal to
                    // that record is not applied again.
                    object lastAddInputState = m_taskManager.GetLocalData(tThis);
                    if ((lastAddInputState == null) || (inputState != (int)lastAddInputState))
                    {
                        m_taskManager.SetLocalData(tThis, inputState);
                        m_nowInputState = inputState;
                    }
                }

            }

            return false;
        }

        private bool Task_AddInput(TaskManager.ID tThis, int nExecNum, float fExecSec, object tParam)
        {
            const int EXEC_NUM = 1;

            if (nExecNum <= EXEC_NUM)
            {
                return false;
            }

            if (tParam == null)
            {
                return true;
            }

            m_nowInputState = (int)tParam;
            return true;
        }

    }

} // namespace LORBERIA
