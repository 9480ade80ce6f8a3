/*
 * Turns a facing direction and a walk flag into player state names such as stand_b or walk_r and
 * plays them on layer 0. The setters mark the state dirty only when a value changes, and
 * ChangeAnimation consumes that flag. It also plays fixed, undirected states such as win, timeup
 * and knock.
 */
using UnityEngine;
using LORBERIA;

namespace Bom
{
    public class PlayerAnimationController : BomAnimationController
    {
	    //=========================================================================================
	    // const, static
	    //=========================================================================================

    	
	    //=========================================================================================
	    // public
	    //=========================================================================================
    	
	    //=========================================================================================
	    // protected
	    //=========================================================================================
        protected State m_state = new State();
        /// <summary>
        /// When true, a direction or walk change keeps the old state's normalized time, so the
        /// cycle continues.
        /// </summary>
        protected bool m_frameContinue = true;

		/// <summary>
		/// m_state starts as default(State) with a zero dir until ClearState calls Reset.
		/// </summary>
		protected struct State
		{
			public Vector3 dir;
			public bool isWalk;
			
			public void Reset()
			{
				dir = Vector3.down;
				isWalk = false;
			}
		}

	    //=========================================================================================
	    // private
	    //=========================================================================================
		
		
		
	    //=========================================================================================
		// const, static
		//=========================================================================================
        
        /////////////////////////////////////////////////////////////////////////////////////////
        //=========================================================================================
        // public function (MonoBehavior)
        //=========================================================================================
		protected override void Update()
		{
			base.Update();
		}

        //=========================================================================================
        // public function
        //=========================================================================================
        public override void ChangeAnimation(bool useDirty = true)
		{
			if(m_isLock == true) { return; }
			// Only the dirty flag gates the call here; useDirty is not read and no lock is taken.
			if(m_isDirty == false) { return; }
			
			AnimatorStateInfo info = m_animator.GetCurrentAnimatorStateInfo(0);
			
			float normalizedTime = 0.0f;
			if(m_frameContinue == true)
			{
				normalizedTime = info.normalizedTime;	
			}

			string dirCode = string.Empty;
			string walkCode = string.Empty;
			
			if(m_state.isWalk)
			{
				walkCode = "walk";
			}
			else
			{
				walkCode = "stand";
			}
			
			dirCode = GetDirAnimationCode();
			// Cleared before the hash comparison, so the change is consumed even when the play is
			// skipped.
			m_isDirty = false;

			// E.g. isWalk false with dir (0,1) gives stand_b.
			string testCode = walkCode+dirCode;
			if(testCode.GetHashCode() == info.fullPathHash)
			{
				return;
			}

			m_animator.Play(walkCode+dirCode, 0, normalizedTime);
		}

        public void	SetStateDir(Vector3 dir)
		{
			Vector3 normalizedDir = dir.normalized;
			// Compares only x and y within 0.0001 after normalizing, so tiny jitter or a change in
			// z alone leaves the state clean.
			if(Math2D.IsFlaotEqual(m_state.dir.x, normalizedDir.x, 0.0001f) &&
			   Math2D.IsFlaotEqual(m_state.dir.y, normalizedDir.y, 0.0001f))
			   {
				   return;
			   }
			
			m_state.dir = normalizedDir;
			m_isDirty = true;
		}

        public void	SetStateWalk(bool enable)
		{
			if(m_state.isWalk == enable)
			{
				return;
			}
			
			m_state.isWalk = enable;
			m_isDirty = true;
		}

        public void	ClearState()
		{
			// Reset gives dir down and no walk; with the lock released and dirty set, the next
			// ChangeAnimation plays stand_f.
			m_state.Reset();
			m_isLock = false;
			m_isDirty = true;
		}

		public void	PlayDead()
		{
			m_animator.Play("dead");
		}

		public void	PlayWin()
		{
			m_animator.Play("win");
		}

		public void	PlayWinWait()
		{
			m_animator.Play("winWait");
		}

		public void	PlayTimeup()
		{
			m_animator.Play("timeup");
		}

		public void PlayKnok()
		{
			m_animator.Play("knock");
		}

		public void	PlayThrow()
		{
			m_animator.Play("throw_" + GetDirAnimationCode());
		}

        public string GetDirAnimationCode()
        {
			// Horizontal wins for diagonals: (-0.6, 0.8) gives _l; the zero vector gives _f.
			if(m_state.dir.x < 0) { return "_l"; }
			if(0 < m_state.dir.x) { return "_r"; }
			if(m_state.dir.y < 0) { return "_f"; }
			if(0 < m_state.dir.y) { return "_b"; }
			return "_f";
        }

	    //=========================================================================================
	    // protected function
	    //=========================================================================================
	
	    //=========================================================================================
        // private function
        //=========================================================================================

    }
}
