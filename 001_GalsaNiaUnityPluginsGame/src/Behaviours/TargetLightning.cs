/*
 * Draws a jittering lightning line between two transforms in world space every frame. The line is
 * a 20-point cubic Bezier whose control points leave each end along that transform's up axis,
 * scaled per component by its localScale. The control points sit at half the distance between the
 * ends. Perlin-noise offsets that vanish at both ends then push the points sideways. Both targets
 * must be set before Update runs.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[RequireComponent(typeof(LineRenderer))]
	public class TargetLightning : MonoBehaviour
	{
		public const int NUMBER_OF_VERTICES = 20;

		public float roughness = 100;
		public float speed = 1;
		public float amplitude = 0.2f;

		public Transform targetA;
		public Transform targetB;

		void Start ()
		{
			LineRenderer lineRenderer = GetComponent<LineRenderer>();
			lineRenderer.SetVertexCount(NUMBER_OF_VERTICES);
			lineRenderer.SetWidth(0.1f, 0.1f);
			lineRenderer.useWorldSpace = true;
			lineRenderer.castShadows = false;
			lineRenderer.receiveShadows = false;
		}

		void Update ()
		{
			Vector3 positionA = targetA.position;
			Vector3 normalA = Vector3.Normalize(targetA.up);
			//scale the direction
			normalA.x *= targetA.localScale.x;
			normalA.y *= targetA.localScale.y;
			normalA.z *= targetA.localScale.z;

			Vector3 positionB = targetB.position;
			Vector3 normalB = Vector3.Normalize(targetB.up);
			//scale the direction
			normalB.x *= targetB.localScale.x;
			normalB.y *= targetB.localScale.y;
			normalB.z *= targetB.localScale.z;

			// For ends 4 apart, with targetA's up along world up and localScale.y 2, normalA is
			// (0, 2, 0) and controlA sits 4 units above A.
			float clampDistance = (positionB - positionA).magnitude / 2;
			Vector3 controlA = positionA + normalA * clampDistance;
			Vector3 controlB = positionB + normalB * clampDistance;
			
			LineRenderer lineRenderer = GetComponent<LineRenderer>();
			
			for (int i = 0; i < NUMBER_OF_VERTICES; i++)
			{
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

				Vector3 left = Vector3.Cross(Vector3.up, bitangent);
				Vector3 up = Vector3.Cross(bitangent, left);

				// The offset is 0 at both ends and equals amplitude at the midpoint, s = 0.5.
				float camberFactor = (1 - Mathf.Cos(s * Mathf.PI * 2)) / 2 * amplitude;
				// The noise value serves as an angle that turns the offset in the left-up plane;
				// roughness sets how it varies along the line and speed how it varies over time.
				float phase = Mathf.PerlinNoise(0, s * roughness + Time.time * speed);
				float widthOffset = Mathf.Sin(phase) * camberFactor;
				float heightOffset = Mathf.Cos(phase) * camberFactor;

				lineRenderer.SetPosition(i, point + left * widthOffset + up * heightOffset);
			}
		}
	}
}
