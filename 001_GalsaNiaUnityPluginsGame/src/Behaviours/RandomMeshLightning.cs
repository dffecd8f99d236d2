/*
 * Draws short-lived lightning arcs between neighbouring vertices of a skinned mesh.
 * RandomMeshLightning spawns child instances at spawnRate per second. Each instance joins a random
 * vertex to another corner of a triangle that uses it, and is removed after lightningLifeTime
 * seconds. Each RandomMeshLightningInstance draws a 20-point cubic Bezier between its two
 * vertices, bulged outward along their normals and jittered by scrolling Perlin noise. The spawner
 * pushes its current roughness, speed, amplitude and material to the live instances every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent(typeof(SkinnedMeshRenderer))]
	public class RandomMeshLightning : MonoBehaviour
	{
		public float spawnRate = 2;
		public float lightningLifeTime = 1;
		public float roughness = 100;
		public float speed = 1;
		public float amplitude = 0.2f;

		public List<RandomMeshLightningInstance> lightningInstances;

		private float toBeSpawned;

		public Material lightningMaterial;

		void Start ()
		{
			lightningInstances = new List<RandomMeshLightningInstance>();
		}

		void Update()
		{
			//spawn as many instances as spawn rate suggests from last update
			toBeSpawned += Time.deltaTime * spawnRate;
			// Fractions carry over: spawnRate 2 at 0.016 seconds per frame adds 0.032 each frame,
			// so one instance spawns about every 31 frames.
			int numberSpawned = (int)toBeSpawned;
			for (int i = 0; i < numberSpawned; i++)
				PickTwoAdjacentVertices ();
			toBeSpawned -= numberSpawned;

			// kill instances that have lived enough
			for (int i = lightningInstances.Count - 1; i >= 0; i--)
			{
				RandomMeshLightningInstance instance = lightningInstances[i];
				if (instance.birthTime + instance.lifeTime <= Time.time)
				{
					instance.gameObject.transform.parent = null;
					GameObject.DestroyImmediate(instance.gameObject);

					lightningInstances.RemoveAt(i);
				}
				else
				{
					instance.roughness = roughness;
					instance.speed = speed;
					instance.amplitude = amplitude;
					instance.GetComponent<LineRenderer> ().sharedMaterial = lightningMaterial;
				}

			}
		}

		private void PickTwoAdjacentVertices()
		{
			// Vertex data comes from the shared mesh in its own space, not from the current
			// skinned pose.
			Mesh mesh = GetComponent<SkinnedMeshRenderer> ().sharedMesh;

			if (null == mesh)
				return;

			int vertexIndexA = UnityEngine.Random.Range(0, mesh.vertexCount);

			// Only submesh 0 is searched, and a vertex that it never references produces no spawn.
			int[] indices = mesh.GetIndices (0);

			List<int> linkIndicies = new List<int> ();

			for (int i = 0; i < indices.Length; ++i) {
				if (indices [i] == vertexIndexA) {
					linkIndicies.Add (i);
				}
			}

			if (linkIndicies.Count == 0)
				return;

			int linkIndex = linkIndicies [UnityEngine.Random.Range(0, linkIndicies.Count)];
			// Treats the index buffer as a triangle list: linkPos is the corner within its
			// triangle, and the switch picks one of the other two corners. For triangle [4, 7, 9]
			// with vertex 7 at corner 1, goRight gives 4 and otherwise 9.
			int linkPos = linkIndex % 3;
			bool goRight = UnityEngine.Random.Range(0, 2) == 0;

			int vertexIndexB = 0;
			switch (linkPos) {
			case 0:
				vertexIndexB = goRight ? indices [linkIndex + 1] : indices [linkIndex + 2];
				break;
			case 1:
				vertexIndexB = goRight ? indices [linkIndex - 1] : indices [linkIndex + 1];
				break;
			case 2:
				vertexIndexB = goRight ? indices [linkIndex - 2] : indices [linkIndex - 1];
				break;
			}

			GameObject newGo = new GameObject ();
			newGo.transform.parent = this.transform;
			newGo.name = "lightningInstance";

			RandomMeshLightningInstance newInstance = newGo.AddComponent<RandomMeshLightningInstance> ();

			newInstance.positionA = mesh.vertices [vertexIndexA];
			newInstance.normalA = mesh.normals [vertexIndexA];
			newInstance.positionB = mesh.vertices [vertexIndexB];
			newInstance.normalB = mesh.normals [vertexIndexB];

			newInstance.lifeTime = lightningLifeTime;
			newInstance.birthTime = Time.time;

			lightningInstances.Add(newInstance);
		}
	}

	[RequireComponent(typeof(LineRenderer))]
	public class RandomMeshLightningInstance : MonoBehaviour
	{
		public const int NUMBER_OF_VERTICES = 20;

		public float roughness = 100;
		public float speed = 1;
		public float amplitude = 0.2f;

		public Vector3 positionA;
		public Vector3 normalA;
		
		public Vector3 positionB;
		public Vector3 normalB;

		public float lifeTime;
		public float birthTime;
		
		void Start ()
		{
			LineRenderer lineRenderer = GetComponent<LineRenderer>();
			lineRenderer.SetVertexCount(NUMBER_OF_VERTICES);
			lineRenderer.SetWidth(0.1f, 0.1f);
			lineRenderer.useWorldSpace = false;
			lineRenderer.castShadows = false;
			lineRenderer.receiveShadows = false;
			
			// Fills the points right after the vertex count is set.
			Update();
		}
		
		void Update ()
		{
			float clampDistance = (positionB - positionA).magnitude;
			// Control points sit one A-B distance out along each normal, so the arc leaves and
			// enters along the normals.
			Vector3 controlA = positionA + normalA * clampDistance;
			Vector3 controlB = positionB + normalB * clampDistance;

			LineRenderer lineRenderer = GetComponent<LineRenderer>();
			
			for (int i = 0; i < NUMBER_OF_VERTICES; i++)
			{
				// s runs from 0 to 1 in 19 steps, and t is 1 - s.
				float s = (float)i / (NUMBER_OF_VERTICES - 1);
				float t = 1 - s;
				
				float s2 = s * s;
				float s3 = s2 * s;

				float t2 = t * t;
				float t3 = t2 * t;
				
				//cubic bezier formula
				Vector3 point = t3 * positionA + 
					3*t2*s * controlA +
						3*t*s2 * controlB +
					s3 * positionB;
				
				//first derivative of cubic bezier formula
				Vector3 bitangent = 3 * t2 * (controlA - positionA) +
					2* 3 * t * s * (controlB - controlA) +
					3 * s2 * (positionB - controlB);
				
				bitangent = Vector3.Normalize(bitangent);
				
				// left and up form a frame around the tangent for the sideways offsets.
				Vector3 left = Vector3.Cross(Vector3.up, bitangent);
				Vector3 up = Vector3.Cross(bitangent, left);
				
				// The offset is 0 at both ends and equals amplitude in the middle; s = 0.25 with
				// amplitude 0.2 gives 0.1.
				float camberFactor = (1 - Mathf.Cos(s * Mathf.PI * 2)) / 2 * amplitude;
				// roughness sets how fast the noise varies along the arc and speed how fast it
				// scrolls over time. The noise value serves as an angle that turns the offset
				// within the left-up plane.
				float phase = Mathf.PerlinNoise(0, s * roughness + Time.time * speed);
				float widthOffset = Mathf.Sin(phase) * camberFactor;
				float heightOffset = Mathf.Cos(phase) * camberFactor;
				
				lineRenderer.SetPosition(i, point + left * widthOffset + up * heightOffset);
			}
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.DrawWireSphere (positionA, 0.05f);
			Gizmos.DrawWireSphere (positionB, 0.05f);
		}
	}
}
