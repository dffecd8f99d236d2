/*
 * Parses an animation event string split at '#'. The first field picks one of four event types and
 * the remaining fields become arguments, read by zero-based index.
 */
using System;
using UnityEngine;


namespace GalsaNia.UnityPlugins.Game.Util
{
    public class AnimationEventUtil
    {
        public const string EVENT_STAGING = "stage";
        public const string EVENT_VISIBILITY = "vis";
        public const string EVENT_ATTACHMENT = "attach";
        public const string EVENT_SFX = "sfx";

        public enum AnimationEventType
        {
            Staging,
            Attachment,
            Visibility,
            Sfx
        }

        private string[] args;

        public AnimationEventUtil.AnimationEventType Type
        {
            get;
            private set;
        }

        public AnimationEventUtil(string eventArgs)
        {
            this.args = eventArgs.Split(new char[] { '#' });
            // The match is case-sensitive, so "Vis" or an empty string throws. The literals in the
            // cases equal the EVENT_ constants above.
            switch (this.args[0])
            {
                case "stage":
                    this.Type = AnimationEventUtil.AnimationEventType.Staging;
                    return;
                case "vis":
                    this.Type = AnimationEventUtil.AnimationEventType.Visibility;
                    return;
                case "attach":
                    this.Type = AnimationEventUtil.AnimationEventType.Attachment;
                    return;
                case "sfx":
                    this.Type = AnimationEventUtil.AnimationEventType.Sfx;
                    return;
                default:
                    throw new Exception("invalid animation event: " + eventArgs);
            }
        }

        /// <summary>
        /// The index skips the type field. For "attach#hand#prop", GetArgument(0) returns "hand"
        /// and GetArgument(1) returns "prop". An index past the last field throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string GetArgument(int index)
        {
            return this.args[index + 1];
        }

        public bool GetBoolArgument(int index)
        {
            // bool.Parse accepts "true" or "false" in any letter case and throws FormatException
            // on any other text. For example, "vis#True" gives GetBoolArgument(0) == true.
            return bool.Parse(this.args[index + 1]);
        }
    }
}
