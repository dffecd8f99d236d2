/*
 * Debug page for the sequence player of the current GameContext. While sequences play, it prints
 * one text block per playing sequence, built by GetSequenceInfoString from its active actions,
 * pending actions and pending sync groups. With nothing playing and the development debug level,
 * it offers a text field and a button to look up a sequence by id in the ActionSequencePool and
 * play it.
 */
using System;
using UnityEngine;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.Game.Core.Assets.Pools;

namespace GalsaNia.UnityPlugins.Game.DebugView
{
    public class SequenceDebugMode : DebugMode
    {
        #region meta

        public override string Description { get { return ""; } }

        public override string Name { get { return "Sequence"; } }

        #endregion

        /// <summary>
        /// Keeps the typed id between frames, since the immediate-mode text area returns the
        /// current text on every draw.
        /// </summary>
        private string _triggeredSequenceId = "";

        public SequenceDebugMode(DebugView view)
            : base(view)
        { }

        // ---------------------------------------------------------------

        #region main methods

        public override void PrintContent()
        {
            // Begin and End are paired outside the context check, so the layout stays balanced
            // when there is no GameContext.
            GUILayout.BeginVertical(GetBackgroundStyle());

            if (View.Application.GameContext != null)
            {
                var player = View.Application.GameContext.SequencePlayer;
                if (player.IsActive)
                {
                    foreach (var seq in player.PlayingSequences)
                    {
                        GUILayout.Label(GetSequenceInfoString(seq));
                    }
                }
                else if (View.Application.GetDebugLevel() == DebugLevel.Development)
                {
                    GUILayout.Label("Sequence ID:");
                    _triggeredSequenceId = GUILayout.TextArea(_triggeredSequenceId);

                    if (GUILayout.Button("Trigger Sequence"))
                    {
                        // Unknown ids return null, and the button then does nothing.
                        var seq = PoolManager.Instance.GetPool<ActionSequencePool>().GetTypedAssetById(_triggeredSequenceId);
                        if (seq != null)
                        {
                            player.PlaySequence(seq, -1, true);
                        }
                    }
                }
                else
                {
                    GUILayout.Label("no active sequences");
                }
            }

            GUILayout.EndVertical();
        }

        public override void Update()
        { }

        #endregion

        public static string GetSequenceInfoString(ActionSequence seq)
        {
            // For example, a sequence with one active action produces its id, a "#######" line,
            // "Active:" and then " * " followed by the action's text.
            string infoStr = seq.Id + Environment.NewLine + "#######" + Environment.NewLine;

            if (seq.ActiveActions.Count > 0)
            {
                infoStr += "Active:" + Environment.NewLine;
                foreach (var action in seq.ActiveActions)
                {
                    infoStr += " * " + PrintSequenceAction(action) + Environment.NewLine;
                }
                infoStr += Environment.NewLine;
            }

            // PendingActions is counted through LINQ, which enumerates it; an empty collection
            // omits the whole section.
            if (System.Linq.Enumerable.Count(seq.PendingActions) > 0)
            {
                infoStr += "Pending:" + Environment.NewLine;
                foreach (var action in seq.PendingActions)
                {
                    // Pending lines also show what MayActivate returns for each action at the time
                    // of drawing.
                    infoStr += PrintSequenceAction(action) + " [mayActivate: " + action.MayActivate() + "]" + Environment.NewLine;
                }
                infoStr += Environment.NewLine;
            }

            if (System.Linq.Enumerable.Count(seq.PendingSyncGroups) > 0)
            {
                infoStr += "Pending Groups:" + Environment.NewLine;
                foreach (var group in seq.PendingSyncGroups)
                {
                    // Groups with an empty or null id print as "* generated *", followed by their
                    // action count in brackets.
                    var groupName = (!String.IsNullOrEmpty(group.Id)) ? group.Id : "* generated *";
                    infoStr += groupName + " (" + group.Actions.Count + ")" + Environment.NewLine;
                    foreach (var action in group.Actions)
                    {
                        infoStr += "  - " + PrintSequenceAction(action) + " [mayActivate: " + action.MayActivate() + "]" + Environment.NewLine;
                    }
                }
                infoStr += Environment.NewLine;
            }

            infoStr += Environment.NewLine + Environment.NewLine;

            return infoStr;
        }

        private static string PrintSequenceAction(SeqAction action)
        {
            // The base text is the action type followed by its id in brackets; the checks below
            // append more lines.
            var str = action.Type + " (" + action.Id + ")";

            // The checks are independent, so an action implementing several of these types adds
            // one extra line per match.
            if (action is SpeachAction)
            {
                str += Environment.NewLine + (action as SpeachAction).Text.AssetId;
            }
            if (action is IAnimationUser)
            {
                str += Environment.NewLine + (action as IAnimationUser).GetSceneObjectId() + " -> " + (action as IAnimationUser).GetAnimation();
            }
            if (action is IVisualStateUser)
            {
                str += Environment.NewLine + (action as IVisualStateUser).GetSceneObjectId() + " -> " + (action as IVisualStateUser).GetVisualState();
            }

            return str;
        }
    }
}
