/*
 * Animates an arcing stream as a chain of points drawn by the attached LineRenderer, one vertex
 * per molecule. Start spreads molecule ages evenly over lifeTime. Each Update moves every molecule
 * along a parabola from its start position, clamps it at the cutoff height, writes its vertex and
 * ages it. Any molecule older than lifeTime goes back to the emitter as vertex 0.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent(typeof(LineRenderer))]
	public class WaterStream : MonoBehaviour
	{
		public int numberMolecules;
		public float lifeTime;
		public float steepness;
		public float thickness;
		public float cutoff;

		private List<Molecule> _molecules;
		
		private class Molecule
		{
			public Vector3 startPosition;
			public Vector3 position;
			public Vector3 offset;
			public Vector3 direction;
			public float size;
			public float t;
			public int index;
		}
		
		private void Start()
		{
			LineRenderer r = GetComponent<LineRenderer>();
			r.SetVertexCount(numberMolecules);
			r.SetWidth(thickness, thickness);
			
			_molecules = new List<Molecule>();
			for (int i = 0; i < numberMolecules; ++i)
			{
				Molecule m = new Molecule();
				// Ages spread from 0 to lifeTime, e.g. 5 molecules with lifeTime 2 start at 0,
				// 0.5, 1, 1.5 and 2.
				m.t = (float)i / (float)(numberMolecules - 1) * lifeTime;
				m.direction = transform.forward;
				m.direction.y = 0f;
				m.direction.Normalize();
				m.size = 0f;
				m.index = i;
				_molecules.Add(m);
			}
		}
		
		private void Update()
		{
			LineRenderer r = GetComponent<LineRenderer>();
						
			for (int i = _molecules.Count - 1; i >= 0; --i)
			{
				Molecule m = _molecules[i];
				float t = m.t - m.offset.x;
				// Horizontal distance grows one unit per second of age, while height peaks at age
				// offset.x; until a molecule is first recycled, its offset and start position are
				// zero vectors.
				m.position = m.startPosition + new Vector3(0f, -t * t * steepness + m.offset.y, 0f) + m.direction * m.t;
				m.size = m.position.y < cutoff ? 0f : m.size;
				m.position.y = m.position.y < cutoff ? cutoff : m.position.y;
				
				if (m.index < _molecules.Count)
				{
					r.SetPosition(m.index, m.position);
				}
				
				// Advances by the frame delta, so speed does not depend on frame rate.
				m.t += Time.deltaTime;
								
				if (m.t > lifeTime)
				{
					m.direction = transform.forward;
					m.direction.y = 0f;
					m.direction.Normalize();
					
					float d1 = Vector3.Dot(m.direction, transform.forward);
					float d2 = Vector3.Dot(Vector3.up, transform.forward);
					
					float k = 0.1f;
					if (!Mathf.Approximately(d1, 0f))
					{
						k = d2 / d1;
					}
					
					// The parabola's slope at age 0 is 2·x·steepness, which equals the launch
					// slope k (forward.y over the horizontal length of forward); e.g. forward
					// tilted up 45° gives k = 1, and with steepness 2, x = 0.25.
					float x = k / (2f * steepness);
					float y = x * x;
					
					m.t -= lifeTime;
					m.offset = new Vector3(x, y, 0f);
					m.size = d2 < 0f ? d2 : 0f;
					m.position = m.startPosition = transform.position;
					// Index -1 plus the shift below makes this molecule vertex 0 and moves every
					// other molecule one slot outward, so vertices stay ordered by age; slots
					// pushed past the end are skipped by the bounds check above.
					m.index = -1;
					
					for (int j = 0; j < _molecules.Count; ++j)
						_molecules[j].index++;
				}
			}
		}
		
		void OnDrawGizmos()
		{
			if (_molecules != null)
			{
				foreach (Molecule m in _molecules)
				{
					Gizmos.color = Color.cyan;
					Gizmos.DrawSphere(m.position, m.size * thickness);
				}
				
				Gizmos.DrawCube(new Vector3(transform.position.x, cutoff, transform.position.z), new Vector3(1f, 0f, 1f));
			}
		}
	}
	
}
