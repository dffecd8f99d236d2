/*
 * Builds a closed outline polygon from OBJ-style text or from a mesh's vertex array. It then
 * derives each edge's vector and length and a center point, and spawns Count prefab instances
 * spaced evenly along the perimeter, each facing that center. Every frame each scarab either rests
 * with its animation frozen or turns toward its heading and walks. When a leg runs out, Reorient
 * blends attractor pull, random scatter and the old heading into a new heading, then keeps the
 * scarab off the outline edges. Awake's order matters: the vertices must exist before edges, the
 * center needs the edges, and spawning needs all of them.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Globalization;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    [AddComponentMenu("Fabrikam/FX/Scarabs")]
    public class ScarabSwarmBehaviour : MonoBehaviour
    {
        public int Count = 15;
        /// <summary>
        /// Maximum turn in degrees per second, since Update passes dt * Agility to RotateTowards.
        /// </summary>
        public float Agility = 300.0f;

        public float MinSpeed = 0.5f;
        public float MaxSpeed = 1.5f;

        /// <summary>
        /// A rest of Delay = MinRest + (MaxRest - MinRest) * random is taken only when it is not
        /// negative. With the defaults, -2 + 3r &gt;= 0 only for r &gt;= 2/3, so about a third of
        /// legs rest for up to one second.
        /// </summary>
        public float MinRest = -2.0f;
        public float MaxRest = 1.0f;
        /// <summary>
        /// Leg length is ScatterDistance * (0.5 + r), which is 0.25 to 0.75 with the default of
        /// 0.5.
        /// </summary>
        public float ScatterDistance = 0.5f;
        public float ScatterAngle = 120.0f;

        public float TargetWeight = 1.0f;
        public float ScatterWeight = 3.0f;
        public float CurrentWeight = 2.0f;

        public Mesh OutlineMesh;
        public TextAsset OutlineSource;
        public GameObject Prefab;

        /// <summary>
        /// Each attractor must carry a SceneObjectIdentifier, because its IsEnabled flag is read
        /// directly.
        /// </summary>
        public List<GameObject> Attractors;

        /// <summary>
        /// Outline vertices in walking order, used as world positions. _oSeg[c] runs from vertex c
        /// to vertex c+1, with the last edge closing back to vertex 0, and _oLen holds the edge
        /// lengths.
        /// </summary>
        List<Vector3> _oVtx = new List<Vector3>();
        List<Vector3> _oSeg = new List<Vector3>();
        List<float> _oLen = new List<float>();

        private Vector3 _outlineCenter;

        List<Scarab> _scarabs = new List<Scarab>();

        public void Awake()
        {
			// Text source wins when both a text asset and a mesh are set.
			if(OutlineSource != null)
				Parse(OutlineSource.text);
			else if(OutlineMesh != null)
				Parse(OutlineMesh);

            ProcessOutline();
            CalcOutlineCenter();

			Debug.Log("Scarab Awake!");

			Spawn(Count);
        }

        /// <summary>
        /// The outline follows the mesh's vertex array order; triangles are ignored.
        /// </summary>
        void Parse(Mesh OutlineMesh)
        {
			Vector3[] vertices = OutlineMesh.vertices;

			foreach(Vector3 vtx in vertices)
				_oVtx.Add(vtx);
		}

        void Spawn(int numScarabs)
        {
            int segment = 0, numSegs = _oVtx.Count;
            Vector3 raster = _oVtx[segment];

            // Each scarab sits one spacing further along the perimeter than the previous one,
            // starting from vertex 0. For a unit square (perimeter 4) with 8 scarabs, the spacing
            // is 0.5: the first lands mid-edge, the second on vertex 1, and so on.
            for (int s = 0; s < numScarabs; s++)
            {
                float pathLength = _oLen.Sum() / numScarabs;
                while (pathLength > 0)
                {
                    Vector3 tip = _oVtx[(segment + 1) % numSegs];
                    Vector3 delta = tip - raster;

                    float legLength = Math.Min(delta.magnitude, pathLength);
                    pathLength -= legLength;

                    // If distance remains, the whole leg was used and the walk moves on to the
                    // next vertex. Landing exactly on a vertex leaves segment unchanged, so the
                    // next scarab meets a zero-length leg and simply advances.
                    if (pathLength > 0)
                    {
                        raster = tip; 
                        segment++;
                    }
                    else
                    {
                        raster += delta.normalized * legLength;
                    }
                }

                _scarabs.Add(Spawn(raster));
            }
        }

        public void Update()
        {
            float dt = UnityEngine.Time.deltaTime;

            foreach (Scarab scarab in _scarabs)
            {
                // Freshly built scarabs have Delay 0 and Distance 0. They rest for one frame, take
                // one small step, and then get their first heading from Reorient.
                if (scarab.Delay >= 0)
                {
                    scarab.SetAnimSpeed (0.0f);
                    scarab.Delay -= dt;
                }
                else
                {
                    Transform src = scarab.GO.transform;

                    // The squared cosine between heading and facing, clamped to zero. A scarab 60
                    // degrees off its heading moves at 0.25 of full rate, and one facing away only
                    // turns in place.
                    float frontBias = Mathf.Pow(Math.Max(0, Vector3.Dot(scarab.Dir, src.forward)), 2);
                    
                    //damp by proximity avoid-jitter
                    float distanceDamp = Math.Min(1.0f, 10.0f * scarab.Distance * (10.0f * scarab.Distance) + 0.3f);

                    float animSpeed = frontBias * distanceDamp; 
                    scarab.SetAnimSpeed (animSpeed);

                    // The same factor drives both animation playback and movement, so the gait
                    // stays matched to the distance covered.
                    float delta = dt * scarab.Speed * animSpeed;

					src.rotation = Quaternion.RotateTowards(src.rotation, Quaternion.LookRotation(scarab.Dir), dt * Agility);
					src.position += src.forward * delta;

                    scarab.Distance -= delta;
                    if (scarab.Distance < 0)
                        Reorient(scarab);
                }
            }
        }

        void Reorient(Scarab scarab)
        {
            float angle = UnityEngine.Random.Range(-ScatterAngle, ScatterAngle);
            Vector3 scttrDir = Quaternion.Euler(0, angle, 0) * scarab.Dir;
            Vector3 attrDir = CalcAttraction(scarab);

            // Attraction is not normalized, so its size against the weights decides how strongly
            // attractors steer. Zeroing y keeps every heading in the horizontal plane.
            scarab.Dir = TargetWeight * attrDir + ScatterWeight * scttrDir + CurrentWeight * scarab.Dir;
            scarab.Dir.y = 0;
            scarab.Dir.Normalize();

            // One random value sets both distance and speed, so longer legs are also faster. At
            // 0.5 with the defaults, the leg is 0.5 long at speed 1.0.
            float random = UnityEngine.Random.value;
            scarab.Distance = ScatterDistance * (0.5f + random);

            scarab.Speed = MinSpeed + (MaxSpeed - MinSpeed) * random;

            random = UnityEngine.Random.value;
            scarab.Delay = MinRest + (MaxRest - MinRest) * random;

            // The position is nudged first so that AvoidBoundaries tests the leg from where the
            // scarab really is.
            EnforceBoundaries(scarab);
            AvoidBoundaries(scarab);
        }

        Vector3 CalcAttraction(Scarab scarab)
        {
            Vector3 attraction = Vector3.zero;
            foreach (GameObject att in Attractors)
            {
                SceneObjectIdentifier attid = att.GetComponent<SceneObjectIdentifier>();
                if(attid.IsEnabled)
                {
                    Vector3 attOffset = att.transform.position - scarab.Pos;
                    // |o| / (1 + |o|²) never exceeds 0.5, so this factor is always 1. Each enabled
                    // attractor therefore adds its unit direction times its X scale.
                    float distance = Math.Max(1.0f, attOffset.magnitude / (1.0f + attOffset.sqrMagnitude)); // Basically size based
                    attraction += distance * attOffset.normalized * att.transform.localScale.x;
                }
            }

            return attraction;
        }

        void EnforceBoundaries(Scarab scarab)
        {
            Vector3 pos = scarab.Pos;

            int numSegs = _oVtx.Count;
            for (int c = 0; c < numSegs; c++)
            {
                Vector3 start = _oVtx[c];
                Vector3 delta = _oSeg[c];

                // t in [0,1] means the perpendicular foot of the position falls inside this edge.
                float t = Vector3.Dot(delta, pos - start) / delta.sqrMagnitude;
                if (t >= 0 && t <= 1)
                {
                    Vector3 normal = start + t * delta - pos;
                    if (normal.magnitude <= 0.2f)
                    {
                        // The edge turned a quarter turn about Y. A positive incidence means the
                        // scarab is on the side opposite perp, so it is moved onto the edge and
                        // 0.1 beyond it along perp. Which side is inside depends on the outline's
                        // winding order.
                        Vector3 perp = new Vector3(delta.z, 0, -delta.x).normalized;

                        float incidence = Vector3.Dot(perp, normal);
                        if (incidence > 0)
                        {
                            scarab.GO.transform.position += normal + 0.1f * perp;
                        }
                        // Only the first edge within 0.2 is handled, whether or not the scarab was
                        // moved.
                        break;
                    }
                }
            }
        }

        void AvoidBoundaries(Scarab scarab)
        {
            Vector3 pos = scarab.Pos;
            // The planned leg, tested against each edge as a 2D segment intersection in XZ.
            Vector3 walk = scarab.Dir * scarab.Distance;

            int attempts = 5;
            bool tooClose = true;
            // Repeats at most five times while the previous pass found a crossing.
            while (attempts-- > 0 && tooClose != false)
            {
                tooClose = false;

                int numSegs = _oVtx.Count;
                for (int c = 0; c < numSegs; c++)
                {
                    Vector3 start = _oVtx[c];
                    Vector3 delta = _oSeg[c];

                    Vector3 perp = new Vector3(delta.z, 0, -delta.x).normalized;

                    // Only edges that the heading runs against (opposite perp) are tested.
                    float incidence = Vector3.Dot(scarab.Dir, -perp);
                    if (incidence < 0)
                        continue;

                    float denominator = walk.x * delta.z - delta.x * walk.z;
                    float t = (delta.x * (pos.z - start.z) - delta.z * (pos.x - start.x)) / denominator;
                    // t is the fraction along the leg and u the fraction along the edge. Allowing
                    // t up to 1.2 also catches edges just past the leg's end.
                    if (t < 0 || t > 1.2)
                        continue;

                    float u = (walk.x * (pos.z - start.z) - walk.z * (pos.x - start.x)) / denominator;
                    if (u >= 0 && u <= 1)
                    {
                        // Mirrors the heading across the edge, then adds perp and normalizes to
                        // lean further away. The short 0.25 leg makes the scarab reorient again
                        // soon.
                        scarab.Dir += 2 * incidence * perp;
                        scarab.Dir = (scarab.Dir + perp).normalized;
                        scarab.Distance = 0.25f;

                        tooClose = true;
                        break;
                    }
                }
            }
        }

        void ProcessOutline()
        {
            int segmentCount = _oVtx.Count;

            Vector3 delta;
            // Edge c runs from vertex c to c+1. Adding the closing edge afterwards keeps _oSeg and
            // _oLen the same length as _oVtx, which the loops elsewhere rely on.
            for (int c = 0; c < segmentCount - 1; c++)
            {
                delta = _oVtx[c + 1] - _oVtx[c];
                _oSeg.Add(delta);
                _oLen.Add(delta.magnitude);
            }

            delta = _oVtx[0] - _oVtx[segmentCount - 1];
            _oSeg.Add(delta);
            _oLen.Add(delta.magnitude);
        }

        void CalcOutlineCenter()
        {
            _outlineCenter = Vector3.zero;

            int numSegs = _oVtx.Count;
            float sumLenSq = 0;
            for (int c = 0; c < numSegs; c++)
            {
                float lenSq = _oLen[c] * _oLen[c];
                // Edge midpoints weighted by squared length, so long edges pull the center harder
                // than clusters of short ones.
                _outlineCenter += lenSq * (_oVtx[c] + 0.5f * _oSeg[c]);
                sumLenSq += lenSq;
            }

            _outlineCenter /= sumLenSq;
        }

        Scarab Spawn(Vector3 pos)
        {
            GameObject go = Instantiate(Prefab) as GameObject;
			Transform inst = go.transform;
			inst.parent = gameObject.transform;
            inst.position = pos;
            // New scarabs face the outline center, and their first heading comes from this facing.
            inst.rotation = Quaternion.LookRotation(_outlineCenter - pos);

            return new Scarab(go);
        }

        void Parse(string text)
        {
            StringReader reader = new StringReader(text);
            // en-US parsing reads '.' as the decimal separator whatever the system locale is.
            CultureInfo englishUs = new CultureInfo("en-us");
            
            string line = reader.ReadLine();
            while (line != null)
            {
                if (line.StartsWith("v "))
                {
                    string[] coords = line.Substring(2).Split(' ');

                    // X is negated, mirroring the outline, and the 0.01 scale turns 100 file units
                    // into 1 world unit. Lines not starting with "v " are ignored.
                    Vector3 vtx = new Vector3(
                            -float.Parse(coords[0], englishUs),
                            float.Parse(coords[1], englishUs),
                            float.Parse(coords[2], englishUs)
                        );
                    vtx *= 0.01f;

                    _oVtx.Add(vtx);
                }

                line = reader.ReadLine();
            }
        }

        void OnDrawGizmos()
        {
            int count = _oVtx.Count;
            if (count < 2)
                return;

            int n = 0;
            while (n < count - 1)
            {
                // Edge colour fades from green at the first edge toward red at the last. The
                // closing edge reuses the last colour.
                Gizmos.color = new Color((float)n / count, 1.0f - (float)n / count, 0.0f);
                Gizmos.DrawLine(_oVtx[n], _oVtx[n + 1]);

                n++;
            }

            Gizmos.DrawLine(_oVtx[0], _oVtx[count - 1]);

            foreach (GameObject att in Attractors)
            {
                SceneObjectIdentifier attid = att.GetComponent<SceneObjectIdentifier>();
                Gizmos.color = attid.IsEnabled ? Color.blue : Color.cyan;
                Gizmos.DrawSphere(att.transform.position, 0.05f);
            }
        }

        /// <summary>
        /// Per-scarab steering state. Dir is the target heading, Distance is what is left of the
        /// current leg, and Delay is the remaining rest while it is not negative.
        /// </summary>
        private class Scarab
        {
            public GameObject GO;
            public float Speed = 1.0f;
            public Vector3 Dir;
            public float Distance;
            public float Delay;

            public Vector3 Pos
            {
                get { return GO.transform.position; }
            }

            private AnimationState _anim;

            public Scarab(GameObject go)
            {
                GO = go;
                _anim = GO.GetComponentInChildren<Animation>()["scarab_standard"];
                Dir = go.transform.forward;
                Distance = 0;
            }

            internal void SetAnimSpeed(float animspeed)
            {
                // Does nothing when the child Animation has no "scarab_standard" state.
                if(_anim != null)
                    _anim.speed = animspeed;
            }
        }
    }
}
