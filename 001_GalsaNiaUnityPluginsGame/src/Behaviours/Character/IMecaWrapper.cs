/*
 * Lists the character motion states and defines a wrapper around a Unity Animator. The wrapper
 * advances in Update by reading a driver's requests and exposes clip timing, the current state's
 * normalized time, steer and step ratios, the motion state and a settable posture.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public enum MotionState
    {
        Idle,           // Stop and Idle animation selected
        StartSmallStep,
        SmallStep,
        StartWalk,
        Walk,
        StartTurnAround,
        StandTurn,
        StartStandTurn,
        TurnAround,
        Stop,
        PlayAnimation
    }

    public interface IMecaWrapper
    {

        float SteerRatio { get; set; }
        float StepRatio { get; set; }
        Animator Animator { get; set; }

        void Destroy();

        void Update(IMecaDriver driver);

        float GetNormalizedTime(AnimationClip clip);
        float GetTime(AnimationClip clip);

        float GetCurrentActiveStateNormalizedTime();

        MotionState MotionState { get; set; }

        void SetPosture(string posture_name);
    }
}
