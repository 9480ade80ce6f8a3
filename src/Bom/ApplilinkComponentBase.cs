/*
 * Adds a one-shot ApplilinkInitialize hook for subclasses, run from the base AD initialization
 * step.
 */
using LORBERIA;

namespace Bom
{
    public class ApplilinkComponentBase : ADComponentBase
    {
        protected bool m_applilinkInitialized;

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        protected override void OnADInitialize()
        {
            base.OnADInitialize();
            ApplilinkPreInitialize();
        }

        void ApplilinkPreInitialize()
        {
            // Does nothing until m_adInitialized is positive. After that, the flag makes later
            // calls return early, so the hook runs at most once.
            if (m_adInitialized <= 0)
            {
                return;
            }

            if (m_applilinkInitialized)
            {
                return;
            }

            // The flag is set before the hook runs, so a hook that throws is not retried.
            m_applilinkInitialized = true;
            ApplilinkInitialize();
        }

        protected virtual void ApplilinkInitialize()
        {

        }
    }
}
