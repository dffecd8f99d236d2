/*
 * Spawns a swarm of prefab instances under this object and moves each one every frame toward a
 * random nearby target. Each bee pauses briefly when it arrives, then asks this owner for a new
 * target. RequestTarget always steps toward a random point on a sphere of Radius around this
 * object, which keeps the swarm clustered. Every bee faces along the current camera's forward
 * direction. VerifyPopulation grows or shrinks the swarm to match Count and saves Count and Radius
 * whenever the size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[AddComponentMenu("GalsaNia/FX/Bees")]
	public class InsectsBehaviour : MonoBehaviour, IBoidOwner, IApplicationComponentBehaviour<CameraManager>, IPersistenceBehaviour
	{
		private static readonly string PERSISTENT_COUNT = "beeCount";
		private static readonly string PERSISTENT_RADIUS = "beeRadius";

		public GameObject Prefab;

		public float DeadZone = 0.2f;
		public float Count = 10f;
		public float Radius;
		public float Speed = 1f;

		private List<Boid> _boids = new List<Boid>();

		/// <summary>
		/// One bee: it owns its spawned GameObject and a ZoneChase that moves it toward _target,
		/// and _hover holds the pause time left after it reaches the target.
		/// </summary>
		private class Boid
		{
			private ZoneChase _chase = new ZoneChase();
			private Vector3 _target;
			private float _hover = 0f;
			public GameObject GO;

			public Boid(GameObject go, float deadZone) {
				GO = go;
				_target = GO.transform.position;
				// The chase starts at the spawn position, where the bee already is.
				_chase.Value = _target;
				_chase.Agility = 3f;
				_chase.CapSpeed = 2.5f;
				_chase.CapZone = 3f * deadZone;
				_chase.DeadZone = deadZone;
			}

			public void Update(Vector3 alignment, float dt, IBoidOwner owner)
			{
				GO.transform.rotation = Quaternion.LookRotation(alignment);

				if (_hover > 0)
				{
					_hover -= dt;
					if (_hover < 0)
					{
						_target = owner.RequestTarget(GO.transform.position);
					}
				}
				else if (Vector3.Distance(_target, GO.transform.position) < _chase.DeadZone + 0.1f)
				{
					// The bee is within DeadZone + 0.1 of its target, so it pauses. The random
					// draw is usually negative, so the pause is usually 0.01: a draw of -1.2 gives
					// 0.01, and a draw of 0.2 gives 0.2 units of scaled time.
					_hover = Math.Max(0.01f, UnityEngine.Random.Range(-2f, 0.3f));
				}

				_chase.Chase(_target, dt);
				GO.transform.position = _chase.Value;
			}
		}

		private CameraManager _camMgr = null;
		private PersistenceState _state;

		public void Awake()
		{
			for (int i = 0; i < Count; ++i)
				_boids.Add(Spawn());
		}

		public void SetComponent(CameraManager component)
		{
			_camMgr = component;
		}

		private Boid Spawn()
		{
			GameObject go = Instantiate(Prefab) as GameObject;
			Transform transform = go.transform;
			transform.parent = this.gameObject.transform;
			transform.localPosition = Vector3.zero;

			return new Boid(go, DeadZone);
		}

		public Vector3 RequestTarget(Vector3 currentPos)
		{
			Vector3 dir = new Vector3(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f));
			dir.Normalize();
			dir *= this.Radius;

			Vector3 trueDir = this.transform.position + dir - currentPos;

			// With DeadZone 0.2 and Radius 0.8 the step length lies between 0.36 and 0.52, so each
			// target is only part of the way to the sphere point.
			float distance = DeadZone + UnityEngine.Random.Range(0.2f * this.Radius, 0.4f * this.Radius);
			return currentPos + trueDir.normalized * distance;
		}

		public void Update()
		{
			VerifyPopulation();

			Vector3 camDir = Vector3.forward;
			if (_camMgr != null && _camMgr.CurrentCamera != null)
			{			
				camDir = _camMgr.CurrentCamera.Camera.transform.rotation * Vector3.forward;
			}
			// Speed scales both the hover countdown and the chase step.
			float dt = Time.deltaTime * Speed;
			foreach (Boid bee in _boids) {
				bee.Update(camDir, dt, this);
			}
		}

		private void VerifyPopulation()
		{
			Count = Math.Max(Count, 0f);
			// Fractional counts round up, so a Count of 2.3 gives 3 bees.
			int target = Mathf.CeilToInt(Count);
			if (_boids.Count == target)
				return;

			if (null != _state)
			{
				_state.SetData<float>(PERSISTENT_COUNT, "value", Count);
				_state.SetData<float>(PERSISTENT_RADIUS, "value", Radius);
			}

			while (_boids.Count < target)
				_boids.Add(Spawn());

			while (_boids.Count > target)
			{
				Destroy(_boids.Last().GO);
				_boids.RemoveAt(_boids.Count - 1);
			}
		}

		public void SetPersistence(PersistenceState state)
		{
			_state = state;
			// Stored values override the inspector, with defaults of 60 bees and radius 0.8. The
			// next VerifyPopulation applies a changed Count.
			Count = state.GetData<float>(PERSISTENT_COUNT, "value", 60f);
			Radius = state.GetData<float>(PERSISTENT_RADIUS, "value", 0.8f);
		}

	}
}
