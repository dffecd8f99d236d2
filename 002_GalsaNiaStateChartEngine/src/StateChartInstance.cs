/*
 * Runs one state chart built from its template, with SCXML-style semantics. Start and Send feed
 * events into macrosteps. Each macrostep selects the enabled transitions, runs them as a
 * microstep, then keeps taking eventless transitions and internal events until nothing more is
 * enabled. A microstep exits the transitions' exit sets while recording history, runs the
 * transition actions, then enters the targets with their ancestors and default descendants. The
 * configuration, the recorded history and both event queues are per-instance state shared by these
 * methods. Every script and action runs through the binding, wrapped in
 * SetStateProperties/RemoveStateProperties so scripts see this instance's Properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// A running chart made from a template. Events are processed one at a time, SCXML style:
    /// each Send takes the enabled transitions, then eventless transitions and raised events
    /// until the chart is stable. Scripts run through the data binding.
    /// </summary>
    public class StateChartInstance
    {
        /// <summary>
        /// Bounds the microsteps of one macrostep, so an eventless loop cannot hang the game.
        /// </summary>
        private const int MaxMicrosteps = 1000;

        /// <summary>
        /// Active states: each active atomic state together with the ancestors that were entered
        /// along with it.
        /// </summary>
        private readonly HashSet<State> _configuration = new HashSet<State>();
        /// <summary>
        /// Maps a history pseudo-state to the states it recorded when its parent was last exited;
        /// Start clears it but Halt does not.
        /// </summary>
        private readonly Dictionary<State, List<State>> _history = new Dictionary<State, List<State>>();
        /// <summary>
        /// Events from raise actions and done.state events; they are consumed inside RunToStable
        /// within the current macrostep.
        /// </summary>
        private readonly Queue<StateChartEvent> _internalQueue = new Queue<StateChartEvent>();
        /// <summary>
        /// Events from Send, taken one macrostep at a time.
        /// </summary>
        private readonly Queue<StateChartEvent> _externalQueue = new Queue<StateChartEvent>();
        /// <summary>
        /// True while Start or ProcessExternalQueue runs; Send then only queues, so an event sent
        /// from a script is processed after the current one finishes.
        /// </summary>
        private bool _processing;

        public StateChartInstance(StateChartTemplate template, IDataBinding binding, InstanceId instanceId)
        {
            Template = template;
            Binding = binding;
            InstanceId = instanceId;
            Properties = new StateProperties();
        }

        public StateChartTemplate Template { get; private set; }
        public IDataBinding Binding { get; private set; }
        public InstanceId InstanceId { get; private set; }
        /// <summary>
        /// Shown to scripts while this instance runs them; filled from the template's parameters
        /// on Start.
        /// </summary>
        public StateProperties Properties { get; private set; }
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Ids of the active states in document order.
        /// </summary>
        public IEnumerable<string> ActiveStates
        {
            // Sorted and copied with ToList, so callers get a snapshot; states without an id are
            // left out.
            get { return _configuration.OrderBy(s => s.DocumentOrder).Where(s => s.Id != null).Select(s => s.Id).ToList(); }
        }

        public bool IsInState(string id)
        {
            var state = Template.GetState(id);
            // A null or unknown id yields false, since GetState returns null for both.
            return state != null && _configuration.Contains(state);
        }

        /// <summary>
        /// Evaluates the parameters, enters the initial configuration and runs to a stable state.
        /// </summary>
        public void Start()
        {
            // A second Start on a running instance does nothing.
            if (IsRunning)
            {
                return;
            }
            IsRunning = true;
            _configuration.Clear();
            // Starting again after Stop begins from scratch, so recorded history is dropped here.
            _history.Clear();
            _internalQueue.Clear();
            Binding.StartInstance(InstanceId);
            // Set before the parameter scripts and the initial entry run, so events they send wait
            // for the drain at the end.
            _processing = true;
            Binding.SetStateProperties(Properties);
            try
            {
                foreach (var parameter in Template.Parameters)
                {
                    // Evaluated in template order, each result stored under the parameter's name;
                    // an empty expression stores null.
                    Properties[parameter.Name] = EvaluateParameter(parameter);
                }
                // A root without an initial transition enters its first child state.
                var initial = Template.Root.Initial ?? DefaultInitial(Template.Root);
                if (initial != null)
                {
                    // The initial transition runs as a microstep with no event, so its actions and
                    // the entry actions get null eventdata.
                    Microstep(new List<Transition> { initial }, null);
                }
                RunToStable();
            }
            finally
            {
                Binding.RemoveStateProperties();
                _processing = false;
            }
            // Events queued during startup are processed only once _processing is cleared; a chart
            // that already reached a top-level final state has stopped and skips this.
            ProcessExternalQueue();
        }

        public void Send(string eventName)
        {
            Send(eventName, null);
        }

        /// <summary>
        /// Processes one external event; an event sent while another is processed is queued.
        /// </summary>
        public void Send(string eventName, object eventData)
        {
            // Events sent to a stopped instance are dropped.
            if (!IsRunning)
            {
                return;
            }
            _externalQueue.Enqueue(new StateChartEvent(eventName, eventData));
            // A re-entrant Send during processing returns at once; the running loop picks the
            // event up.
            if (!_processing)
            {
                ProcessExternalQueue();
            }
        }

        /// <summary>
        /// Exits all active states (running their onexit actions) and stops the instance.
        /// </summary>
        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            Binding.SetStateProperties(Properties);
            try
            {
                // Onexit runs in descending document order, the same order a microstep uses; no
                // history is recorded on Stop.
                foreach (var state in _configuration.OrderByDescending(s => s.DocumentOrder).ToList())
                {
                    RunActions(state.OnExit, null);
                }
            }
            finally
            {
                Binding.RemoveStateProperties();
                // Halt sits in finally so the instance stops even if an onexit action throws.
                Halt();
            }
        }

        /// <summary>
        /// Also reached when a top-level final state is entered; it empties both queues, so pending
        /// events are dropped.
        /// </summary>
        private void Halt()
        {
            _configuration.Clear();
            _externalQueue.Clear();
            _internalQueue.Clear();
            IsRunning = false;
            Binding.StopInstance(InstanceId);
        }

        private object EvaluateParameter(Parameter parameter)
        {
            if (string.IsNullOrEmpty(parameter.Expression))
            {
                return null;
            }
            // The expression is wrapped as a return statement and the first value the binding
            // returns becomes the parameter's value; no result gives null.
            var results = Binding.ExecuteScript("return " + parameter.Expression, null, InstanceId);
            return results != null && results.Length > 0 ? results[0] : null;
        }

        private void ProcessExternalQueue()
        {
            _processing = true;
            try
            {
                // IsRunning is checked per event because a microstep may halt the chart.
                while (IsRunning && _externalQueue.Count > 0)
                {
                    var ev = _externalQueue.Dequeue();
                    Binding.SetStateProperties(Properties);
                    try
                    {
                        // One macrostep: the external event's transitions if any, then
                        // RunToStable.
                        var transitions = SelectTransitions(ev);
                        if (transitions.Count > 0)
                        {
                            Microstep(transitions, ev);
                        }
                        RunToStable();
                    }
                    finally
                    {
                        Binding.RemoveStateProperties();
                    }
                }
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// Takes eventless transitions, then internal events, until neither is left.
        /// </summary>
        private void RunToStable()
        {
            // Each eventless microstep and each dequeued internal event counts as one step, even
            // one that enables nothing. After MaxMicrosteps the method returns, and leftover
            // internal events wait for the next macrostep.
            for (var step = 0; step < MaxMicrosteps && IsRunning; step++)
            {
                // Eventless transitions take priority over queued internal events.
                var transitions = SelectTransitions(null);
                if (transitions.Count > 0)
                {
                    Microstep(transitions, null);
                    continue;
                }
                if (_internalQueue.Count == 0)
                {
                    return;
                }
                var ev = _internalQueue.Dequeue();
                transitions = SelectTransitions(ev);
                if (transitions.Count > 0)
                {
                    Microstep(transitions, ev);
                }
            }
        }

        /// <summary>
        /// For each active atomic state in document order, the first enabled transition from it
        /// or its ancestors; ev null selects eventless transitions. Conflicting ones are dropped.
        /// </summary>
        private List<Transition> SelectTransitions(StateChartEvent ev)
        {
            var selected = new List<Transition>();
            // Atomic states are visited in document order, so on a conflict the transition found
            // for an earlier state wins.
            foreach (var atomic in _configuration.Where(s => s.IsAtomic).OrderBy(s => s.DocumentOrder).ToList())
            {
                Transition found = null;
                // Walks from the atomic state up through its ancestors; the first state with an
                // enabled transition ends the search, so a child's transition overrides its
                // ancestors'.
                for (var state = atomic; state != null && found == null; state = state.Parent)
                {
                    foreach (var t in state.Transitions)
                    {
                        var eventMatches = ev == null ? t.IsEventless : t.Matches(ev.Name);
                        // The condition is evaluated only when the event matches, with ev null for
                        // eventless transitions; within one state the first match in list order is
                        // taken.
                        if (eventMatches && (t.Condition == null || Binding.EvaluateCondition(t.Condition, ev, InstanceId)))
                        {
                            found = t;
                            break;
                        }
                    }
                }
                // Parallel regions under a shared ancestor can find the same transition; it is
                // kept only once.
                if (found != null && !selected.Contains(found))
                {
                    var exits = ExitSet(new[] { found });
                    // A transition is dropped when its exit set overlaps that of one already
                    // selected. Targetless transitions have empty exit sets, so they never
                    // conflict.
                    if (!selected.Any(other => ExitSet(new[] { other }).Overlaps(exits)))
                    {
                        selected.Add(found);
                    }
                }
            }
            return selected;
        }

        private void Microstep(List<Transition> transitions, StateChartEvent ev)
        {
            // This order runs onexit before the transitions' actions and onentry after them.
            ExitStates(transitions, ev);
            foreach (var t in transitions)
            {
                RunActions(t.Actions, ev);
            }
            EnterStates(transitions, ev);
        }

        private void ExitStates(List<Transition> transitions, StateChartEvent ev)
        {
            var exits = ExitSet(transitions).OrderByDescending(s => s.DocumentOrder).ToList();
            foreach (var state in exits)
            {
                // History is recorded for every exited state before any state is removed, because
                // the recording reads the configuration: deep history keeps the active atomic
                // descendants, shallow history the active direct children.
                foreach (var history in state.Children.Where(c => c.IsHistory))
                {
                    _history[history] = _configuration
                        .Where(s => history.Type == StateType.DEEP_HISTORY
                            ? s.IsAtomic && s.IsDescendantOf(state)
                            : s.Parent == state)
                        .OrderBy(s => s.DocumentOrder)
                        .ToList();
                }
            }
            foreach (var state in exits)
            {
                RunActions(state.OnExit, ev);
                _configuration.Remove(state);
            }
        }

        private void EnterStates(List<Transition> transitions, StateChartEvent ev)
        {
            var toEnter = new HashSet<State>();
            var defaultEntry = new HashSet<State>();
            foreach (var t in transitions)
            {
                foreach (var target in t.Targets)
                {
                    // Adds the targets with their default descendants; a history target resolves
                    // to the states it stands for.
                    AddDescendants(target, toEnter, defaultEntry);
                }
                var domain = Domain(t);
                // Also adds the ancestors between each effective target and the domain, the domain
                // itself excluded.
                foreach (var target in EffectiveTargets(t))
                {
                    AddAncestors(target, domain, toEnter, defaultEntry);
                }
            }
            // Entered in document order; a state that is already active is skipped, so its onentry
            // does not run again.
            foreach (var state in toEnter.OrderBy(s => s.DocumentOrder))
            {
                if (_configuration.Contains(state))
                {
                    continue;
                }
                _configuration.Add(state);
                RunActions(state.OnEntry, ev);
                // The initial transition's actions run only when the state was entered by default,
                // not when it was entered as an ancestor of a deeper target.
                if (defaultEntry.Contains(state) && state.Initial != null)
                {
                    RunActions(state.Initial.Actions, ev);
                }
                if (state.Type == StateType.FINAL)
                {
                    var parent = state.Parent;
                    // A final child of the root stops the whole instance, and states later in the
                    // entry order are not entered.
                    if (parent == Template.Root || parent == null)
                    {
                        Halt();
                        return;
                    }
                    // done.state.<parent id> goes to the internal queue and is handled within the
                    // same macrostep.
                    _internalQueue.Enqueue(new StateChartEvent("done.state." + parent.Id, null));
                    var grandParent = parent.Parent;
                    // If the parent is a region of a parallel state whose regions are all in final
                    // states, that parallel state is done as well.
                    if (grandParent != null && grandParent.Type == StateType.PARALLEL &&
                        grandParent.GetChildStates().All(IsInFinalState))
                    {
                        _internalQueue.Enqueue(new StateChartEvent("done.state." + grandParent.Id, null));
                    }
                }
            }
        }

        private void AddDescendants(State state, HashSet<State> toEnter, HashSet<State> defaultEntry)
        {
            // A history pseudo-state is never entered itself. It stands for its remembered states,
            // or else its initial targets, or else its parent's first child state, and the
            // ancestors up to its parent are filled in.
            if (state.IsHistory)
            {
                List<State> remembered;
                var targets = _history.TryGetValue(state, out remembered)
                    ? remembered
                    : (state.Initial != null ? state.Initial.Targets : state.Parent.GetChildStates().Take(1).ToList());
                foreach (var s in targets)
                {
                    AddDescendants(s, toEnter, defaultEntry);
                }
                foreach (var s in targets)
                {
                    AddAncestors(s, state.Parent, toEnter, defaultEntry);
                }
                return;
            }
            toEnter.Add(state);
            if (state.IsCompound)
            {
                // Marked so that EnterStates runs this state's initial actions.
                defaultEntry.Add(state);
                var initial = state.Initial ?? DefaultInitial(state);
                foreach (var s in initial.Targets)
                {
                    AddDescendants(s, toEnter, defaultEntry);
                }
                foreach (var s in initial.Targets)
                {
                    AddAncestors(s, state, toEnter, defaultEntry);
                }
            }
            else if (state.Type == StateType.PARALLEL)
            {
                foreach (var child in state.GetChildStates())
                {
                    // A region already covered by an explicit target keeps it; only the other
                    // regions get default entry.
                    if (!toEnter.Any(s => s == child || s.IsDescendantOf(child)))
                    {
                        AddDescendants(child, toEnter, defaultEntry);
                    }
                }
            }
        }

        private void AddAncestors(State state, State ancestor, HashSet<State> toEnter, HashSet<State> defaultEntry)
        {
            // Stops short of ancestor; with a null ancestor it walks all the way up.
            for (var anc = state.Parent; anc != null && anc != ancestor; anc = anc.Parent)
            {
                toEnter.Add(anc);
                if (anc.Type == StateType.PARALLEL)
                {
                    foreach (var child in anc.GetChildStates())
                    {
                        if (!toEnter.Any(s => s == child || s.IsDescendantOf(child)))
                        {
                            AddDescendants(child, toEnter, defaultEntry);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first child state as the target of a compound state without initial.
        /// </summary>
        private static Transition DefaultInitial(State state)
        {
            // A synthetic transition with no event, condition or actions; it has no targets when
            // the state has no child states.
            var transition = new Transition { Source = state };
            transition.Targets.AddRange(state.GetChildStates().Take(1));
            return transition;
        }

        private HashSet<State> ExitSet(IEnumerable<Transition> transitions)
        {
            var result = new HashSet<State>();
            foreach (var t in transitions)
            {
                // Targetless transitions exit nothing.
                if (t.Targets.Count == 0)
                {
                    continue;
                }
                var domain = Domain(t);
                foreach (var s in _configuration)
                {
                    if (domain == null || s.IsDescendantOf(domain))
                    {
                        result.Add(s);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The state whose descendants the transition exits and enters.
        /// </summary>
        private State Domain(Transition t)
        {
            var targets = EffectiveTargets(t);
            // The root's own initial transition has the root as its domain.
            if (t.Source == Template.Root && t.Source.Initial == t)
            {
                return Template.Root;
            }
            // An internal transition from a compound state to states inside it keeps the source
            // active.
            if (t.Internal && t.Source.IsCompound && targets.All(s => s.IsDescendantOf(t.Source)))
            {
                return t.Source;
            }
            // Otherwise the domain is the nearest compound ancestor of the source that contains
            // every target. Example: S1 and S2 are children of compound P. S1 → S2 gets domain P,
            // so S1 and its active descendants are exited and S2 is entered. An external S1 → S1
            // also gets P, so S1 is exited and re-entered.
            for (var anc = t.Source.Parent; anc != null; anc = anc.Parent)
            {
                if (anc.IsCompound && targets.All(s => s.IsDescendantOf(anc)))
                {
                    return anc;
                }
            }
            // With no such ancestor, the root is the domain.
            return Template.Root;
        }

        private List<State> EffectiveTargets(Transition t)
        {
            var result = new List<State>();
            foreach (var s in t.Targets)
            {
                // A history target is replaced by what it stands for: its remembered states first,
                // then its initial transition's targets (resolved again), then its parent's first
                // child state.
                if (s.IsHistory)
                {
                    List<State> remembered;
                    if (_history.TryGetValue(s, out remembered))
                    {
                        result.AddRange(remembered);
                    }
                    else if (s.Initial != null)
                    {
                        result.AddRange(EffectiveTargets(s.Initial));
                    }
                    else
                    {
                        result.AddRange(s.Parent.GetChildStates().Take(1));
                    }
                }
                else
                {
                    result.Add(s);
                }
            }
            return result;
        }

        private bool IsInFinalState(State state)
        {
            // A compound state counts as final when a final child is active, a parallel one when
            // every region is final; any other state returns false.
            if (state.IsCompound)
            {
                return state.GetChildStates().Any(s => s.Type == StateType.FINAL && _configuration.Contains(s));
            }
            if (state.Type == StateType.PARALLEL)
            {
                return state.GetChildStates().All(IsInFinalState);
            }
            return false;
        }

        private void RunActions(List<IAction> actions, StateChartEvent ev)
        {
            foreach (var action in actions)
            {
                // Checked before each action, so once the instance halts the rest of the list is
                // skipped.
                if (!IsRunning)
                {
                    return;
                }
                // Raise actions are handled here by queuing an internal event with no data; every
                // other action goes to the binding with the current event.
                var raise = action as RaiseAction;
                if (raise != null)
                {
                    _internalQueue.Enqueue(new StateChartEvent(raise.EventName, null));
                }
                else
                {
                    Binding.ExecuteAction(action, ev, InstanceId);
                }
            }
        }
    }
}
