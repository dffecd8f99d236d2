/*
 * Loads a binary file of per-bone keyframes and turns each frame into an additive facial
 * expression for a character's bones. Load parses frame i of every bone into expression i.
 * Localize then takes frame 0 as the reference pose, removes it from the list and subtracts it
 * from every remaining frame. After subtracting, Localize binds each noticeably changed bone to
 * the transform of the same name under the root bone. Expression.Apply adds a weighted share of
 * those offsets to the bones' current local position and rotation. Each call adds to whatever the
 * bones hold at that moment.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.Util
{
    public class FacialExpressionSet
    {
        public class Frame
        {
            public Transform Target;
            public Quaternion Rotation = default(Quaternion);
            public Vector3 Position = Vector3.zero;
        }
        
        public class Expression
        {
            /// <summary>
            /// Lists every frame name created so far, including names created only by reading the
            /// indexer.
            /// </summary>
            public IEnumerable<string> Bones { get { return _frames.Keys; } }
            
            public Dictionary<string, Frame> _frames = new Dictionary<string, Frame>();
            
            /// <summary>
            /// Reading a bone that has no frame creates an empty Frame and stores it. Lookups
            /// therefore grow the dictionary, which is why Localize checks Bones before indexing
            /// the reference.
            /// </summary>
            public Frame this[string boneName]
            {
                get
                {
                    if (!_frames.ContainsKey(boneName) || _frames[boneName] == null)
                    {
                        _frames[boneName] = new Frame();
                    }

                    return _frames[boneName];
                }
            }

            /// <summary>
            /// Weight 0 returns at once. Weight 1 adds the full offset, and 0.5 adds half the
            /// position offset and a rotation slerped halfway from identity. Frames without a
            /// Target, meaning unbound or unchanged bones, are skipped.
            /// </summary>
            public void Apply(float weight)
            {
                if (weight == 0f) {
                    return;
                }
                foreach (var tuple in this._frames.Values)
                {
                    if (tuple.Target == null)
                    {
                        continue;
                    }
                    Vector3 position = Vector3.Lerp(Vector3.zero, tuple.Position, weight);
                    Quaternion rotation = Quaternion.Slerp(Quaternion.identity, tuple.Rotation, weight);
                    // Position is added and rotation is multiplied on the right, so the offset
                    // applies in the bone's local space on top of its current pose.
                    tuple.Target.localPosition += position;
                    tuple.Target.localRotation *= rotation;
                }
            }
        }

        private Expression _reference;

        List<Expression> _expressions = new List<Expression>();

        Dictionary<string, Transform> _boneCache = new Dictionary<string, Transform>();

        public FacialExpressionSet()
        {

        }

        /// <summary>
        /// Parse reads frame indices in order from 0. A missing index there always equals Count, so
        /// Insert appends, and later bones reuse the expressions the first bone created.
        /// </summary>
        public Expression this[int index]
        {
            get
            {
                if (_expressions.Count <= index || _expressions[index] == null)
                {
                    _expressions.Insert(index, new Expression());
                }

                return _expressions[index];
            }
        }

        public void Load(byte[] binary, Transform rootBone)
        {
            // ASCII encoding makes ReadChars and PeekChar consume one byte per character, which
            // matches byte-counted name lengths.
            using (BinaryReader reader = new BinaryReader(new MemoryStream(binary), System.Text.Encoding.ASCII))
            {
				this.Parse(reader);
            }

            // Localize must follow parsing, because it needs the full reference frame 0 before it
            // can turn the other frames into offsets.
            Localize(rootBone);
        }

        /// <summary>
        /// Reads twelve floats, a 3×3 rotation followed by a translation. It negates selected
        /// entries to switch handedness and divides the translation by 100.
        /// </summary>
        private void ParseXAFMatrix(BinaryReader reader, ref Matrix4x4 mtx)
        {
            mtx.m00 = reader.ReadSingle();
            mtx.m10 = -reader.ReadSingle();
            mtx.m20 = -reader.ReadSingle();
            mtx.m01 = -reader.ReadSingle();
            mtx.m11 = reader.ReadSingle();
            mtx.m21 = reader.ReadSingle();
            mtx.m02 = -reader.ReadSingle();
            mtx.m12 = reader.ReadSingle();
            mtx.m22 = reader.ReadSingle();
            mtx.m03 = -reader.ReadSingle() / 100;
            mtx.m13 = reader.ReadSingle() / 100;
            mtx.m23 = reader.ReadSingle() / 100;
        }

        private void ParseXAFScale(BinaryReader reader, ref Vector3 scale)
        {
            scale.x = reader.ReadSingle();
            scale.y = reader.ReadSingle();
            scale.z = reader.ReadSingle();
        }

        /// <summary>
        /// Works like Parse but uses 32-bit name lengths and frame counts, and reads one matrix per
        /// frame. The rotation is rebuilt from the matrix's third column as forward and its second
        /// column as up.
        /// </summary>
        private void ParseXAF(BinaryReader reader)
        {
            System.Diagnostics.Stopwatch perf = new System.Diagnostics.Stopwatch();
            perf.Start();

            string name = "";
            int frameCount = 0;
            int boneIndex = -1;            

            Matrix4x4 mtx = Matrix4x4.identity;
            Vector3 s = Vector3.one;

            // PeekChar returns -1 at the end of the stream, so the loop stops there. A zero byte
            // where the next length starts also stops it.
            while (reader.PeekChar() > 0)
            {
                boneIndex++;
                int len = reader.ReadInt32();
                name = new string(reader.ReadChars(len));
                frameCount = reader.ReadInt32();

                for (var i = 0; i < frameCount; i++)
                {
                    Frame frame = this[i][name];
                    ParseXAFMatrix(reader, ref mtx);
                    frame.Position = mtx.GetColumn(3);
                    frame.Rotation = Quaternion.LookRotation(mtx.GetColumn(2), mtx.GetColumn(1));
                }
            }

            perf.Stop();

            // The log shows the last bone's index and that bone's frame count, not totals. With
            // three bones, the first number is 2.
            Debug.Log(String.Format("Loaded {1} frames of {0} bones in {2} ms.", boneIndex, frameCount, perf.ElapsedMilliseconds));
        }

        private Vector3 ParseTranslation(BinaryReader reader)
        {
            // Values are scaled by 0.01 and x is negated on return. For example, a stored (150,
            // 20, -30) becomes (-1.5, 0.2, -0.3).
            float x = reader.ReadSingle() * 0.01f;
            float y = reader.ReadSingle() * 0.01f;
            float z = reader.ReadSingle() * 0.01f;

            // position in unity is leftbound, but you store it righthanded..
            return new Vector3(-x, y, z);
        }

        private Quaternion ParseRotation(BinaryReader reader)
        {
            float pitch = reader.ReadSingle();
            float yaw = reader.ReadSingle();
            float roll = reader.ReadSingle();

            // rotation is returned in rightbound, unity is leftbound..so this conversion happens

            return Quaternion.Euler(0f, 0f, -roll) * Quaternion.Euler(0f, -yaw, 0f) * Quaternion.Euler(pitch, 0f, 0f);
        }

        /// <summary>
        /// Each bone record holds an Int16 name length, that many ASCII characters and an Int16
        /// frame count. Each frame then has three translation floats and three rotation floats, 24
        /// bytes per frame.
        /// </summary>
        void Parse(BinaryReader reader)
        {
            System.Diagnostics.Stopwatch perf = new System.Diagnostics.Stopwatch();
            perf.Start();

            string name = "";
            int frameCount = 0;
            int boneIndex = -1;

            while (reader.PeekChar() > 0)
            {
                boneIndex++;
                Int16 len = reader.ReadInt16();
                name = new string(reader.ReadChars(len));
                frameCount = reader.ReadInt16();

                for (var i = 0; i < frameCount; i++)
                {
                    Frame frame = this[i][name];
                    frame.Position = this.ParseTranslation(reader);
                    frame.Rotation = this.ParseRotation(reader);
                }
            }

            perf.Stop();
            Debug.Log(String.Format("Loaded {1} frames of {0} bones in {2} ms.", boneIndex, frameCount, perf.ElapsedMilliseconds));
        }

        void Localize(Transform rootBone)
        {
            this.BuildBoneCache(rootBone);
            // After this removal every expression index moves down by one, so this[0] becomes the
            // file's second frame.
            this._reference = this._expressions[0];
            this._expressions.Remove(this._reference);

            foreach (Expression expr in this._expressions)
            {
                foreach (string key in expr.Bones)
                {
                    Frame tgt = expr[key];

                    // Bones missing from the reference or from the skeleton keep their absolute
                    // values and get no Target, so Apply ignores them.
                    if (!this._reference.Bones.Contains(key))
                    {
                        Debug.LogWarning("Bone " + key + " missing in reference!");
                        continue;
                    }

                    Frame refr = this._reference[key];

                    if (!this._boneCache.ContainsKey(key))
                    {
                        Debug.LogWarning("Bone " + key + " missing in skelleton!");
                        continue;
                    }

                    // Position becomes the difference from the reference, and rotation becomes the
                    // turn from the reference rotation to this frame's rotation.
                    tgt.Position = tgt.Position - refr.Position;
                    tgt.Rotation = Quaternion.Inverse(refr.Rotation) * tgt.Rotation;

                    // A bone is bound only if its position moved more than 0.001 units or its
                    // rotation's w differs from exactly 1. Bones below both limits stay unbound
                    // and cost nothing in Apply.
                    bool notZeroSizeChange = tgt.Position.magnitude > 0.001f ? true : false;
                    bool notZeroRotationChange = tgt.Rotation.w != 1 ? true : false;

                    if (notZeroSizeChange || notZeroRotationChange)
                    {
                        tgt.Target = this._boneCache[key];
                    }
                }
            }

            // The cache is only needed while binding. Bound frames keep their own references to
            // the transforms.
            this._boneCache.Clear();
        }

        void BuildBoneCache(Transform rootBone)
        {
            this._boneCache.Clear();
            this.AddBoneCacheRecursive(rootBone);
        }

        void AddBoneCacheRecursive(Transform transform)
        {
            // Bones are keyed by name only. With duplicate names, the transform visited last in
            // this depth-first walk replaces the earlier ones.
            this._boneCache[transform.name] = transform;

            foreach (Transform child in transform)
            {
                this.AddBoneCacheRecursive(child);
            }
        }
    }

}
