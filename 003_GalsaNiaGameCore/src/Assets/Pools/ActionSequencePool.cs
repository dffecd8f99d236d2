using System.Collections.Generic;
using System.Xml;
using GalsaNia.Game.Core.Assets.Sequence;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The action sequences. Each &lt;asset&gt; element is one sequence
    /// (&lt;asset id="seq_intro" blocking="true"&gt;&lt;action type="Fade" targetcolor="0 0 0 1" time="0.5"/&gt;&lt;/asset&gt;)
    /// or holds &lt;sequence&gt; elements of that form, one sequence each.
    /// </summary>
    public class ActionSequencePool : AssetPool<ActionSequence>
    {
        private readonly BaseActionFactory _factory;

        /// <summary>
        /// The factory builds the actions; the caller has initialized it with the binding factory
        /// that script actions use.
        /// </summary>
        public ActionSequencePool(string name, BaseActionFactory factory, IDataBindingFactory bindingFactory)
            : base(name)
        {
            _factory = factory;
        }

        public override void FromXml(XmlNode node, AbstractAssetLoader loader, bool global)
        {
            foreach (XmlElement element in GetSequenceElements(node))
            {
                ActionSequence seq = ActionSequence.FromXml(element, _factory);
                seq.Global = global;
                AddAsset(seq, global);
            }
        }

        /// <summary>
        /// Reads the sequence again from the pool's file or folder of the loader and puts the new
        /// one in its place; nothing changes when the file no longer has it.
        /// </summary>
        public void RefreshSingleAsset(ActionSequence sequence, AbstractAssetLoader loader, bool global)
        {
            List<XmlDocument> docs = loader.GetAssets(Name);
            XmlDocument poolDoc = loader.GetAsset("", Name, "xml");
            if (poolDoc != null)
            {
                docs.Insert(0, poolDoc);
            }
            foreach (XmlDocument doc in docs)
            {
                foreach (XmlNode node in doc.SelectNodes("//asset"))
                {
                    foreach (XmlElement element in GetSequenceElements(node))
                    {
                        if (element.GetAttribute("id") == sequence.Id)
                        {
                            ActionSequence seq = ActionSequence.FromXml(element, _factory);
                            seq.Global = global;
                            AddAsset(seq, false);
                            return;
                        }
                    }
                }
            }
        }

        protected override ActionSequence CreateAsset(XmlElement element)
        {
            return ActionSequence.FromXml(element, _factory);
        }

        private static List<XmlElement> GetSequenceElements(XmlNode node)
        {
            List<XmlElement> result = new List<XmlElement>();
            XmlElement element = node as XmlElement;
            if (element == null)
            {
                return result;
            }
            foreach (XmlElement child in element.SelectNodes("sequence"))
            {
                result.Add(child);
            }
            if (result.Count == 0)
            {
                result.Add(element);
            }
            return result;
        }
    }
}
