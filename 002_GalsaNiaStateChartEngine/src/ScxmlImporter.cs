/*
 * Builds a StateChartTemplate from an SCXML element tree in one recursive pass. ReadChildren walks
 * each element's children, creating State objects through AddChild, transitions through
 * ReadTransition and action lists through ReadExecutable, numbering the states in pre-order as it
 * goes. Transition targets are not looked up while reading. Instead, each transition is paired
 * with its source id and raw target string in the template's Transitions list, and
 * ResolveTransitions runs after the whole tree exists. The template and factory are held in fields
 * only for the duration of one import.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GalsaNia.StateChart.Engine
{
    /// <summary>
    /// Reads SCXML: state, parallel, final, history, initial, transition, onentry/onexit and
    /// datamodel/data. Executable content goes to the data binding factory, except &lt;raise&gt;.
    /// </summary>
    public class ScxmlImporter : IStateChartImporter
    {
        /// <summary>
        /// Set at the start of an import and cleared in finally, so the helper methods work only
        /// inside ImportStateChart.
        /// </summary>
        private StateChartTemplate _sc;
        private IDataBindingFactory _dbFactory;
        /// <summary>
        /// Pre-order counter: the root gets 0, its first child 1, that child's first child 2, and
        /// the next sibling 3.
        /// </summary>
        private int _order;

        /// <summary>
        /// Why the last import returned false.
        /// </summary>
        public string LastError { get; private set; }

        public bool ImportStateChart(string filename, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(filename);
                return ImportStateChart(doc, sc, dbFactory);
            }
            catch (Exception ex)
            {
                // Load errors such as a missing file or malformed XML are reported here with the
                // file name in front, never thrown.
                LastError = filename + ": " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Imports the document element if it is &lt;scxml&gt;, else the first &lt;scxml&gt; inside.
        /// </summary>
        public bool ImportStateChart(XmlDocument doc, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            var root = doc.DocumentElement;
            if (root != null && root.LocalName != "scxml")
            {
                // GetElementsByTagName("*") lists descendants in document order, so the first
                // nested scxml element wins.
                root = FindScxml(root);
            }
            if (root == null)
            {
                LastError = "no <scxml> element";
                return false;
            }
            return ImportStateChart(root, sc, dbFactory);
        }

        public bool ImportStateChart(XmlElement scxml, StateChartTemplate sc, IDataBindingFactory dbFactory)
        {
            // Cleared first, so a successful import leaves it null.
            LastError = null;
            _sc = sc;
            _dbFactory = dbFactory;
            _order = 0;
            try
            {
                // A preset chart id is kept. Otherwise the id attribute is used, which is an empty
                // string when the attribute is absent.
                if (string.IsNullOrEmpty(sc.Id))
                {
                    sc.Id = scxml.GetAttribute("id");
                }
                // The root is always a DEFAULT state that carries the chart id, even though the
                // scxml element itself is not a state.
                sc.Root = new State { Id = sc.Id, Type = StateType.DEFAULT, DocumentOrder = _order++ };
                ReadChildren(scxml, sc.Root);
                // Runs only after the whole tree is read, so a transition may target a state
                // declared later in the document.
                sc.ResolveTransitions();
                return true;
            }
            catch (Exception ex)
            {
                // On failure, sc keeps whatever root and states were built before the exception.
                LastError = ex.Message;
                return false;
            }
            finally
            {
                _sc = null;
                _dbFactory = null;
            }
        }

        private static XmlElement FindScxml(XmlElement parent)
        {
            foreach (XmlNode node in parent.GetElementsByTagName("*"))
            {
                if (node.LocalName == "scxml")
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the child elements of a state (or of the scxml root) into it.
        /// </summary>
        private void ReadChildren(XmlElement element, State state)
        {
            // Read before the children because an initial child element takes precedence; the
            // attribute is used only when no child set Initial.
            var initialIds = element.GetAttribute("initial");
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                switch (child.LocalName)
                {
                    case "state":
                        AddChild(child, state, StateType.DEFAULT);
                        break;
                    case "parallel":
                        AddChild(child, state, StateType.PARALLEL);
                        break;
                    case "final":
                        AddChild(child, state, StateType.FINAL);
                        break;
                    case "history":
                        // Any type other than "deep", including a missing type, makes a shallow
                        // history state.
                        AddChild(child, state, child.GetAttribute("type") == "deep" ? StateType.DEEP_HISTORY : StateType.SHALLOW_HISTORY);
                        break;
                    case "initial":
                        // Only the first transition inside the initial element is used.
                        var initial = FirstChild(child, "transition");
                        if (initial != null)
                        {
                            state.Initial = ReadTransition(initial, state);
                        }
                        break;
                    case "transition":
                        // A history state's transition is its default, not an outgoing transition.
                        if (state.IsHistory)
                        {
                            state.Initial = ReadTransition(child, state);
                        }
                        else
                        {
                            state.Transitions.Add(ReadTransition(child, state));
                        }
                        break;
                    case "onentry":
                        ReadExecutable(child, state.OnEntry);
                        break;
                    case "onexit":
                        ReadExecutable(child, state.OnExit);
                        break;
                    case "datamodel":
                        // Data from any level of the tree goes into the chart-wide Parameters
                        // list.
                        ReadDataModel(child);
                        break;
                }
            }
            if (state.Initial == null && !string.IsNullOrEmpty(initialIds))
            {
                // Example: initial="a b" yields a transition without event or actions whose
                // targets "a b" are resolved together with the others.
                state.Initial = new Transition { Source = state };
                _sc.Transitions.Add(new TempTransition { StartStateId = state.Id, TargetStateIds = initialIds, t = state.Initial });
            }
        }

        private void AddChild(XmlElement element, State parent, StateType type)
        {
            // An empty or missing id becomes null.
            var id = element.GetAttribute("id");
            var state = new State
            {
                Id = string.IsNullOrEmpty(id) ? null : id,
                Type = type,
                Parent = parent,
                DocumentOrder = _order++
            };
            parent.Children.Add(state);
            // Registered before its children are read, so parents come before their descendants in
            // the template.
            _sc.AddState(state);
            ReadChildren(element, state);
        }

        private Transition ReadTransition(XmlElement element, State source)
        {
            // A missing event attribute gives null, while event="" gives an empty string. Only
            // type="internal" makes the transition internal.
            var transition = new Transition
            {
                Source = source,
                Event = element.HasAttribute("event") ? element.GetAttribute("event") : null,
                Internal = element.GetAttribute("type") == "internal"
            };
            var cond = element.GetAttribute("cond");
            // An empty or missing cond means the transition has no guard.
            if (!string.IsNullOrEmpty(cond))
            {
                transition.Condition = _dbFactory.createCondition(cond);
            }
            ReadExecutable(element, transition.Actions);
            // The raw target string, possibly empty, is recorded together with the source id for
            // ResolveTransitions.
            _sc.Transitions.Add(new TempTransition
            {
                StartStateId = source.Id,
                TargetStateIds = element.GetAttribute("target"),
                t = transition
            });
            return transition;
        }

        private void ReadExecutable(XmlElement element, List<IAction> actions)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }
                if (child.LocalName == "script")
                {
                    actions.Add(_dbFactory.createActionFromScript(child.InnerText));
                }
                else if (child.LocalName == "raise")
                {
                    // raise never reaches the data binding factory; it becomes a RaiseAction that
                    // carries the event name.
                    actions.Add(new RaiseAction(child.GetAttribute("event")));
                }
                else
                {
                    actions.Add(_dbFactory.createActionFromXml(child));
                }
            }
        }

        private void ReadDataModel(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                var data = node as XmlElement;
                if (data == null || data.LocalName != "data")
                {
                    continue;
                }
                // As with assign, the expr attribute wins over the trimmed element text.
                var expr = data.HasAttribute("expr") ? data.GetAttribute("expr") : data.InnerText.Trim();
                _sc.Parameters.Add(new Parameter { Name = data.GetAttribute("id"), Expression = expr });
            }
        }

        private static XmlElement FirstChild(XmlElement element, string localName)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                // Checks direct children only; deeper matches are ignored.
                if (node is XmlElement && node.LocalName == localName)
                {
                    return (XmlElement)node;
                }
            }
            return null;
        }
    }
}
