/*
 * Draws a pouring stream as a line through simulated particles. NewWaterStream pours while its up
 * axis, dotted with world up, falls below pourThreshold and it sits at or above cutoffHeight. It
 * then creates a WaterStreamSection, which emits one molecule every pourFrequency seconds. The
 * section moves its molecules under gravity, pins them at cutoffHeight, drops expired ones and
 * destroys itself once empty. When pouring stops the section is released and lives on until its
 * molecules expire, and the next pour starts a new section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	class WaterMolecule
	{
		public Vector3 position;
		public Vector3 velocity;
		public float birthtime;
		public float lifetime;
	}

	[RequireComponent(typeof(LineRenderer))]
	class WaterStreamSection : MonoBehaviour
	{
		private float lastPouredAt;

		public float LastPouredAt
		{
			get { return lastPouredAt; }
		}

		public NewWaterStream target;
		private List<WaterMolecule> molecules = new List<WaterMolecule>();

		public WaterStreamSection()
		{
			lastPouredAt = Time.fixedTime;
		}

		public void PourWaterMolecule(Vector3 startVelocity)
		{
			WaterMolecule molecule = new WaterMolecule();

			molecule.velocity = startVelocity;
			// Late molecules are advanced by the time they missed. With pourFrequency 0.25,
			// LastPouredAt 1.0 and fixedTime 1.6, the loop emits births at 1.0, 1.25 and 1.5,
			// moved along by 0.6, 0.35 and 0.1 seconds of travel.
			float fractionMissed = Time.fixedTime - lastPouredAt;
			molecule.position = target.transform.position + fractionMissed * startVelocity;
			molecule.birthtime = lastPouredAt;
			molecule.lifetime = target.lifetime;

			lastPouredAt += target.pourFrequency;

			molecules.Add(molecule);
		}

		public void Update ()
		{
			LineRenderer lineRenderer = GetComponent<LineRenderer> ();
			lineRenderer.SetVertexCount (molecules.Count);

			Vector3 acceleration = Vector3.down * target.gravity;

			for (int i = molecules.Count - 1; i >= 0 ; i--) {

				WaterMolecule molecule = molecules[i];

				// A molecule expires once it is older than its lifetime: born at 1.0 with lifetime
				// 2, it is removed once fixedTime passes 3.0.
				if (molecule.birthtime + molecule.lifetime < Time.fixedTime)
				{
					molecules.RemoveAt(i);
				}
				else
				{
					// Constant-acceleration step using the frame time step.
					molecule.position += molecule.velocity * Time.deltaTime
						+ 0.5f * acceleration * Time.deltaTime * Time.deltaTime;

					molecule.velocity += acceleration * Time.deltaTime;

					if (molecule.position.y < target.cutoffHeight)
					{
						molecule.position.y = target.cutoffHeight;
						molecule.velocity = Vector3.zero;
					}

					lineRenderer.SetPosition(i, molecule.position);
				}
			}

			if (molecules.Count == 0)
				Destroy(this.gameObject);
		}

		public void OnDrawGizmos()
		{
		}
	}

	public class NewWaterStream : MonoBehaviour, ISetStatusBySceneObject
	{
		public float pourFrequency = 0.25f;
		public float streamWidth = 0.1f;
		public float gravity = 1f;
		public float pourPressure = 1f;
		public float lifetime = 2f;

		public float cutoffHeight = 0;
		public float pourThreshold = 0;

		private WaterStreamSection currentSection;
		public Material streamMaterial;

		public void Update ()
		{
			Vector3 pourDir = transform.up;
			float approx = Vector3.Dot(pourDir, Vector3.up);

			//when tilted far enough to pour
			if (approx < pourThreshold && transform.position.y >= cutoffHeight) {
				if (null == currentSection) {
					GameObject newSectionObj = new GameObject ();
					newSectionObj.name = "Stream Section";
					// RequireComponent makes AddComponent also add the LineRenderer that is
					// configured below.
					currentSection = newSectionObj.AddComponent<WaterStreamSection> ();
					currentSection.target = this;
					
					currentSection.transform.localPosition = Vector3.zero;
					currentSection.transform.localRotation = Quaternion.identity;
					
					LineRenderer lineRenderer = currentSection.GetComponent<LineRenderer> ();
					lineRenderer.material = streamMaterial;
					lineRenderer.SetWidth (streamWidth, streamWidth);
				} 

				while (currentSection.LastPouredAt < Time.fixedTime) {
					float smoothDot = Vector3.Dot(Vector3.down, pourDir);
					// Speed scales with the absolute value of pourDir.y: held horizontal it is 0,
					// and upside down it is pourPressure.
					smoothDot = smoothDot > 0 ? smoothDot : -smoothDot;

					currentSection.PourWaterMolecule(smoothDot * pourDir * pourPressure);
				}
			} else {
				// The old section is not destroyed here; it removes itself once its molecules
				// expire.
				currentSection = null;
			}
		}
		
		public void SetStatus(bool status)
		{
			//enable or disable this component
			this.enabled = status;

		}
	}
}
