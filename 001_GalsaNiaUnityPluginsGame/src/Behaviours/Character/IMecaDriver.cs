/*
 * Defines the inputs that IMecaWrapper.Update pulls from a driver: requested actions as boolean
 * queries, step, strafe, speed and angle values, the current clip with its fade time, and an
 * optional position and rotation to match.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    public interface IMecaDriver
    {
        bool IsMatchRequired(out Vector3? pos, out Quaternion? rot);

        AnimationClip CurrentClip { get; }

        float Step { get; }
        float Strafe { get; }
        float MoveSpeed { get; }
        float MoveAngle { get; }

        float CurrentClipFadeTime { get; }
        float MatchScale { get; }

        // Action driven driver
        bool IsStandTurnRequested();
        bool IsTurnAroundRequested();
        bool IsWalkRequested();
        bool IsStepRequested();
        bool IsStopRequested();
        bool IsAnimationRequested();

        bool IsTalkGestureRequested();

        bool NextClip();
    }
}
