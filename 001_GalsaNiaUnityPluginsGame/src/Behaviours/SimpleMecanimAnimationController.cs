/*
 * An Animator-based AbstractAnimationProvider that accepts only the names listed in
 * animationNames. It plays a state on layer 0 from its start and remembers it as current until its
 * normalized time reaches 1, then reports Success. Visual states, forced times, preparation and
 * origins are empty implementations. Awake caches the Animator that playback and GetTime use.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [RequireComponent(typeof(Animator))]
    public class SimpleMecanimAnimationController : AbstractAnimationProvider
    {
        public string[] animationNames;

        private Animator _animator;
        private string _currentAnimation;

        public void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public override void PrepareAnimation ( string name, bool playTransitionAnimation=true )
        {
        }

        public override bool CanPlayAnimation(string name)
        {
            return HasAnimation( name );
        }

        public override void PlayAnimation( string name, bool force = false, ApplicationActionCompleteCallback onComplete = null )
        {
            // For names not listed, this returns without starting anything or calling onComplete.
            if( HasAnimation( name ) )
            {
                StartCoroutine( PlayAnimationAsync( name, onComplete ) );
            }
        }

        private IEnumerator PlayAnimationAsync( string name, ApplicationActionCompleteCallback onComplete = null )
        {
            // Layer 0 at normalized time 0, so the state restarts from its beginning.
            _animator.Play( name, 0, 0 );
            _animator.Update(0);
            _animator.Update(0); // for some reasons the animtor needs to update twice!?
            _currentAnimation = name;

            // Normalized time keeps growing past 1 on a looping state, so loops also complete
            // after one cycle.
            while( _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1 )
            {
                yield return null;
            }
            _currentAnimation = null;

            if( onComplete != null )
            {
                onComplete( ApplicationActionResult.Success );
            }
        }

        public override bool GetAnimationOrigin ( string animationName, out Vector3 pos, out Quaternion rot )
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
            return false;
        }

        public override bool HasAnimation(string animationName)
        {
            return Array.Exists<string>( animationNames, n => n == animationName );
        }

        public override bool IsPlaying ( string name )
        {
            // Compares against the last started name only; the Animator itself is not queried.
            return _currentAnimation == name;
        }

        public override float GetTime ( string name )
        {
            AnimatorStateInfo currentClipInf = _animator.GetCurrentAnimatorStateInfo(0);
	        // Seconds into whatever state is current on layer 0, whatever name is passed. A
	        // 2-second state at normalized time 0.25 gives 0.5.
	        return currentClipInf.length * _animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
        }

        public override void ForceTime ( string name, float t )
        {
        }

        public override System.Collections.Generic.IEnumerable<string> GetAnimations ()
        {
            foreach( string name in animationNames )
            {
                // Null entries in the inspector array are left out of the listing.
                if( name != null )
                {
                    yield return name;
                }
            }
        }

        public override void SetVisualState(string name, bool force, ApplicationActionCompleteCallback onComplete)
        {
        }

        public override string[] GetVisualStatesInfo()
        {
            return new string[0];
        }

        public override void RegisterVisualStateChangedEvent(VisualStateChangedEventHandler handler)
        {
        }
    }
}
