/*
 * Defines how an avatar is driven: along a path, toward a position, rotation or orientation, or by
 * player axis input, with optional callbacks that report the action's result. It also exposes
 * motion state, position, heading and animation timing queries. It extends the speech behaviour so
 * that a speech provider can be attached.
 */
using GalsaNia.Game.Core.Game;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    using UnityPlugins.Game.SceneObjects.Pathing;

    public interface IAvatarController:ISpeachBehaviour
    {
        bool IsMobile { get; }
        bool IsIdle { get; }
        bool IsWalking { get; }

        void SetEnabled(bool value);

        //Reset the avatar controller back to initial state
        void Reset();

        // Stop movement at next point where idle animation
        void StopMove();

        float GetAvatarAngleViewSpace();

        float GetAnimationNormalizedTime(AnimationClip clip = null);
        float GetDistanceToTarget();

        float GetTurnThreshold();

        void MoveOnPath(Path path, float posTolerance, ApplicationActionCompleteCallback callback = null);
        void MoveOnPathForceMotion(Path path);

        void SetTargetRotation(Quaternion rot, float tolerance = 0);
        void SetTargetPosition(Vector3 pos);
        void SetTargetOrientation(Vector3 targetPosition, float tolerance = 0);
        void MovePlayerDriven(IControllerAxisProvider axis, ApplicationActionCompleteCallback callback = null);
        void SetPosture(string posture);
        MotionState GetMotionState();

        Vector3 GetPosition();
        Quaternion GetRotation();
        Vector3 GetForwardDir();
    }

    /// <summary>
    /// Supplies the current audio level and talking flag that ISpeachBehaviour.SetSpeechProvider
    /// hands to a behaviour.
    /// </summary>
    public interface ISpeachProvider
    {
        float GetCurrentAudioLevel();
        bool IsTalking { get; }
    }
}
