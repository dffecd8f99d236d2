/*
 * Spawns one Prefab instance at each OtherNodes object and at each direct child of GroupNode.
 * Every instance is animated by sampling its looping "Fly Slow" clip at a playback speed that a
 * small state machine changes. Instances rest still, sometimes flap idly, and flap faster after
 * their parent node moves, then settle back.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    using System.Collections.Generic;
    using UnityEngine;
    using utils = GalsaNia.UnityPlugins.Game.Util;

    [AddComponentMenu("GalsaNia/FX/Butterfly")]
    public class ButterflyBehaviour : MonoBehaviour
    {
        public GameObject Prefab;
        public Transform GroupNode;
        public List<GameObject> OtherNodes;

        private List<Buffy> Buffies = new List<Buffy>();

        public void Awake()
        {
            foreach (var node in OtherNodes)
            {
                AddBuffy(node.transform);
            }

            for (int i = 0; i < GroupNode.childCount; i++)
            {
                Transform trx = GroupNode.GetChild(i);
                AddBuffy(trx);
            }
        }

        private void AddBuffy(Transform trx)
        {
            var buffyObject = Instantiate(Prefab) as GameObject;
            Transform buff = buffyObject.transform;
            // The instance is parented to the node at zero local position, so Buffy can read the
            // node's movement through its parent.
            buff.parent = trx;
            buff.localPosition = Vector3.zero;
            buff.localRotation = new Quaternion();

            Buffies.Add(new Buffy(buffyObject, "Fly Slow"));
        }

        public void Update()
        {
            foreach (var buff in Buffies)
                buff.Update(Time.deltaTime);
        }

        class Buffy
        {
            public GameObject GO;
            private AnimationClip _clip;
            private float _time;
            private float _delay;
            private float _targetSpeed;
            utils.ContinuousFloat _speed = new utils.ContinuousFloat(0f, 5f, 0f, 4f);
            enum State { Still, Idle, Flying };
            private State _state;
            private Vector3 _oldPos;

            public Buffy(GameObject go, string loopAnimName)
            {
                this.GO = go;
                // The prefab needs a legacy Animation component with a state of this name. The
                // clip is sampled directly rather than played.
                this._clip = go.animation[loopAnimName].clip;
                _targetSpeed = 0f;
                _delay = Random.Range(0f, 10f);
                _state = State.Still;
            }
            public void Update(float dt)
            {
                // Movement is the local distance the parent moved since the last frame, not
                // divided by dt. Because _time stays 0 until playback first advances, the first
                // jump away from the zero-initialised _oldPos is ignored. With dt 0.02, any move
                // over 0.001 units starts flying at speed 2 + 5 × distance.
                float speed = Vector3.Distance(GO.transform.parent.localPosition, _oldPos);
                _oldPos = GO.transform.parent.localPosition;
                if (_time > 0f && speed > 0.05f * dt)
                {
                    _state = State.Flying;
                    _targetSpeed = 2f + 5f * speed;
                    _delay = Random.Range(0f, 1.2f); // give time to decelerate
                }
                _speed.Change(_targetSpeed, dt);

                // While the delay runs it only counts down. When it expires, Still goes to Idle
                // for 0.5–1.5 s at speed 1–2, Idle returns to Still for up to 15 s, and Flying
                // returns to Still for 5–10 s. Continued movement keeps refreshing Flying's short
                // delay.
                if (_delay > 0f)
                    _delay -= dt;
                else if (_state == State.Still)
                {
                    _state = State.Idle;
                    _delay = Random.Range(0.5f, 1.5f);
                    _targetSpeed = Random.Range(1f, 2f);
                }
                else if (_state == State.Idle)
                {
                    _state = State.Still;
                    _delay = Random.Range(0f, 15f);
                    _targetSpeed = 0f;
                }
                else if (_state == State.Flying)
                {
                    _state = State.Still;
                    _delay = Random.Range(5f, 10f);
                    _targetSpeed = 0f;
                }
                // Playback time wraps by the clip length, so the loop repeats.
                _time = (_time + dt * _speed.Value) % _clip.length;
                GO.SampleAnimation(_clip, _time);
            }
        }
    }
}
