/*
 * Checks that a SceneAtmoObject restores a scene object from a saved PersistenceState and writes
 * later changes back into it. The XML marks the particle system playing, the asset enabled and the
 * "rope" sub-object on. After InitState the object's ParticleSystem plays and the rope's renderer
 * is on. Disabling the sub-object and then the asset turns the renderer off and writes "False"
 * into the same state object.
 */
using System.Xml;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using Xunit;

namespace GalsaNia.Tests.Behaviours
{
    public class SceneObjectTests
    {
        [Fact]
        public void AnAtmoObjectRestoresItsSavedStateAndSavesChanges()
        {
            FrameLoop.Reset();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<state><ParticleSystemIsPlaying value=\"True\"/><enabled value=\"True\"/><subObjects rope=\"True\"/></state>");
            PersistenceState saved = new PersistenceState(doc.DocumentElement);

            GameObject well = new GameObject("well");
            well.SetActive(false);
            SceneObjectIdentifier identifier = well.AddComponent<SceneObjectIdentifier>();
            identifier.AssetId = "well";
            // Relies on ParticleSystemPersistence bringing a ParticleSystem with it, since the
            // test later reads one from the object.
            well.AddComponent<ParticleSystemPersistence>();
            GameObject rope = new GameObject("rope");
            // The rope is a child of the well, so its SubObjectIdentifier "rope" is what
            // DisableSubObject("rope") finds.
            rope.transform.parent = well.transform;
            MeshRenderer ropeRenderer = rope.AddComponent<MeshRenderer>();
            rope.AddComponent<SubObjectIdentifier>().identifier = "rope";
            well.SetActive(true);
            // One step lets the activated components start before the atmo object is built on top
            // of them.
            FrameLoop.Step();

            SceneAtmoObject atmo = new SceneAtmoObject(null, identifier);
            atmo.InitState("scene", saved);
            FrameLoop.Step();
            Assert.True(well.GetComponent<ParticleSystem>().isPlaying);
            Assert.True(ropeRenderer.enabled);

            atmo.DisableSubObject("rope");
            Assert.False(ropeRenderer.enabled);
            atmo.DisableAsset();
            // The assertions read the very PersistenceState passed to InitState, so changes must
            // be written into it, not into a copy.
            Assert.Equal("False", saved.GetData("subObjects", "rope"));
            Assert.Equal("False", saved.GetData("enabled"));
        }
    }
}
