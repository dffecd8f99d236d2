// Stand-in for the Unity engine: Camera (real view/projection math, no rendering but the image-effect calls) and its enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2
    }

    // The project relies on -1 not being a member (QualityDebugMode), so UsePlayerSettings is left out.
    public enum RenderingPath
    {
        VertexLit = 0,
        Forward = 1,
        DeferredLighting = 2
    }

    public class Camera : Behaviour
    {
        private float _fieldOfView = 60f;
        private float _nearClipPlane = 0.3f;
        private float _farClipPlane = 1000f;
        private bool _orthographic;
        private float _orthographicSize = 5f;
        private float? _aspect;
        private Matrix4x4? _projectionMatrix;
        private Matrix4x4? _worldToCameraMatrix;
        private RenderTexture _targetTexture;

        public float depth { get; set; }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);

        public int cullingMask { get; set; } = -1;

        public DepthTextureMode depthTextureMode { get; set; } = DepthTextureMode.None;

        public RenderingPath renderingPath { get; set; } = RenderingPath.Forward;

        /// <summary>Wii U output screen: 0 the TV, 1 the GamePad.</summary>
        public int targetScreenIndex { get; set; }

        /// <summary>Stand-in read-back: the shader set by SetReplacementShader, null when none.</summary>
        public Shader ReplacementShader { get; private set; }

        /// <summary>Stand-in read-back: the tag given to SetReplacementShader.</summary>
        public string ReplacementTag { get; private set; }

        /// <summary>Stand-in read-back: how many times Render() was called.</summary>
        public int RenderCount { get; private set; }

        public float fieldOfView
        {
            get { return _fieldOfView; }
            set { _fieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return _nearClipPlane; }
            set { _nearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return _farClipPlane; }
            set { _farClipPlane = value; }
        }

        public bool orthographic
        {
            get { return _orthographic; }
            set { _orthographic = value; }
        }

        public float orthographicSize
        {
            get { return _orthographicSize; }
            set { _orthographicSize = value; }
        }

        public RenderTexture targetTexture
        {
            get { return _targetTexture; }
            set { _targetTexture = value; }
        }

        /// <summary>
        /// Unity measures pixelWidth and pixelHeight over the camera's viewport rect. This stub has
        /// no rect, so these always report the whole target texture or the whole screen. aspect,
        /// WorldToScreenPoint, ScreenToWorldPoint and ScreenPointToRay therefore all work over that
        /// full area.
        /// </summary>
        public int pixelWidth
        {
            get { return _targetTexture != null ? _targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return _targetTexture != null ? _targetTexture.height : Screen.height; }
        }

        /// <summary>Width / height of the target unless set explicitly.</summary>
        public float aspect
        {
            get
            {
                if (_aspect.HasValue)
                {
                    return _aspect.Value;
                }
                int h = pixelHeight;
                return h > 0 ? pixelWidth / (float)h : 1f;
            }
            // Unlike Unity, which offers ResetAspect, the stub cannot undo an assigned aspect, so
            // once set it no longer follows the target's pixel size.
            set { _aspect = value; }
        }

        /// <summary>Built from fieldOfView/orthographicSize, aspect and the clip planes unless set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get { return _projectionMatrix ?? ToMatrix(ComputeProjection()); }
            // As in Unity, an assigned matrix replaces the one built from fieldOfView,
            // orthographicSize, aspect and the clip planes. Unlike Unity, the stub has no
            // ResetProjectionMatrix, so the assigned value stays until another matrix is assigned.
            set { _projectionMatrix = value; }
        }

        /// <summary>Built from the transform (scale ignored), camera looking down -z, unless set.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return _worldToCameraMatrix ?? ToMatrix(ComputeWorldToCamera()); }
            // As in Unity, an assigned matrix stops the view from following the transform. Unlike
            // Unity, the stub has no ResetWorldToCameraMatrix, so the assigned value stays until
            // another matrix is assigned.
            set { _worldToCameraMatrix = value; }
        }

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in EnabledCameras())
                {
                    if (cam.tag == "MainCamera")
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>All enabled cameras on active GameObjects.</summary>
        public static Camera[] allCameras
        {
            get { return EnabledCameras().ToArray(); }
        }

        private static List<Camera> EnabledCameras()
        {
            var result = new List<Camera>();
            Object[] found = FindObjectsOfType(typeof(Camera));
            if (found == null)
            {
                return result;
            }
            foreach (Object o in found)
            {
                Camera cam = o as Camera;
                if (cam != null && cam.enabled && cam.gameObject != null && cam.gameObject.activeInHierarchy)
                {
                    result.Add(cam);
                }
            }
            return result;
        }

        /// <summary>
        /// The frame loop's rendering (after LateUpdate): for each enabled camera, the enabled
        /// scripts of its GameObject that have OnRenderImage get it in component order, each
        /// reading the previous one's texture: the first a temporary of the camera's pixel size,
        /// the last writing to the camera's target texture (null: the screen). No pixels are
        /// computed.
        /// </summary>
        internal static void RenderImageEffects()
        {
            foreach (Camera cam in EnabledCameras())
            {
                var effects = new List<MonoBehaviour>();
                foreach (Component c in cam.m_GameObject.m_Components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Enabled && !mb.m_Destroyed && ScriptMessages.Find(mb.GetType(), "OnRenderImage", 2) != null)
                    {
                        effects.Add(mb);
                    }
                }
                RenderTexture source = effects.Count > 0 ? RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24) : null;
                for (int i = 0; i < effects.Count; i++)
                {
                    RenderTexture destination = i == effects.Count - 1 ? cam.targetTexture : RenderTexture.GetTemporary(cam.pixelWidth, cam.pixelHeight, 24);
                    ScriptMessages.Send(effects[i], "OnRenderImage", source, destination);
                    RenderTexture.ReleaseTemporary(source);
                    source = destination;
                }
            }
        }

        /// <summary>No image is produced; a target texture counts as created.</summary>
        public void Render()
        {
            RenderCount++;
            if (_targetTexture != null)
            {
                _targetTexture.MarkCreated();
            }
        }

        /// <summary>
        /// Unity then renders with the replacement shader. Here the pair is only stored for
        /// ReplacementShader and ReplacementTag to report, and it changes nothing else, not even
        /// Render.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag)
        {
            ReplacementShader = shader;
            ReplacementTag = replacementTag;
        }

        public void ResetReplacementShader()
        {
            ReplacementShader = null;
            ReplacementTag = null;
        }

        /// <summary>Screen pixels (origin bottom-left); z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float[] view = ViewArray();
            float[] v = Transform4(view, position.x, position.y, position.z, 1f);
            float[] c = Transform4(ProjectionArray(), v[0], v[1], v[2], v[3]);
            float w = c[3];
            if (Math.Abs(w) < 1e-12f)
            {
                w = w < 0f ? -1e-12f : 1e-12f;
            }
            float nx = c[0] / w;
            float ny = c[1] / w;
            return new Vector3((nx * 0.5f + 0.5f) * pixelWidth, (ny * 0.5f + 0.5f) * pixelHeight, -v[2] / v[3]);
        }

        /// <summary>Screen pixels plus z = distance in front of the camera, back to world space.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float[] near;
            float[] far;
            if (!UnprojectToView(position.x, position.y, out near, out far))
            {
                return transform.position;
            }
            float dz = far[2] - near[2];
            float t = Math.Abs(dz) < 1e-12f ? 0f : (-position.z - near[2]) / dz;
            float vx = near[0] + (far[0] - near[0]) * t;
            float vy = near[1] + (far[1] - near[1]) * t;
            float vz = near[2] + dz * t;
            return ViewToWorld(vx, vy, vz);
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float[] near;
            float[] far;
            if (!UnprojectToView(position.x, position.y, out near, out far))
            {
                return new Ray(transform.position, transform.forward);
            }
            Vector3 a = ViewToWorld(near[0], near[1], near[2]);
            Vector3 b = ViewToWorld(far[0], far[1], far[2]);
            return new Ray(a, new Vector3(b.x - a.x, b.y - a.y, b.z - a.z));
        }

        // --- math on row-major float[16] (index = row * 4 + column) ---

        private bool UnprojectToView(float sx, float sy, out float[] near, out float[] far)
        {
            near = null;
            far = null;
            int pw = pixelWidth;
            int ph = pixelHeight;
            float nx = pw > 0 ? 2f * sx / pw - 1f : 0f;
            float ny = ph > 0 ? 2f * sy / ph - 1f : 0f;
            float[] inv = Invert(ProjectionArray());
            if (inv == null)
            {
                return false;
            }
            near = Dehomogenize(Transform4(inv, nx, ny, -1f, 1f));
            far = Dehomogenize(Transform4(inv, nx, ny, 1f, 1f));
            return near != null && far != null;
        }

        private Vector3 ViewToWorld(float x, float y, float z)
        {
            float[] inv = Invert(ViewArray());
            if (inv == null)
            {
                return transform.position;
            }
            float[] p = Dehomogenize(Transform4(inv, x, y, z, 1f));
            return p == null ? transform.position : new Vector3(p[0], p[1], p[2]);
        }

        private float[] ProjectionArray()
        {
            return _projectionMatrix.HasValue ? ToArray(_projectionMatrix.Value) : ComputeProjection();
        }

        private float[] ViewArray()
        {
            return _worldToCameraMatrix.HasValue ? ToArray(_worldToCameraMatrix.Value) : ComputeWorldToCamera();
        }

        private float[] ComputeProjection()
        {
            float n = _nearClipPlane;
            float f = _farClipPlane;
            float a = aspect;
            float[] m = new float[16];
            float depthRange = f - n;
            if (Math.Abs(depthRange) < 1e-12f)
            {
                depthRange = 1e-12f;
            }
            if (_orthographic)
            {
                float size = _orthographicSize;
                m[0] = size * a != 0f ? 1f / (size * a) : 0f;
                m[5] = size != 0f ? 1f / size : 0f;
                m[10] = -2f / depthRange;
                m[11] = -(f + n) / depthRange;
                m[15] = 1f;
            }
            else
            {
                float cot = (float)(1.0 / Math.Tan(_fieldOfView * Math.PI / 360.0));
                m[0] = a != 0f ? cot / a : 0f;
                m[5] = cot;
                m[10] = -(f + n) / depthRange;
                m[11] = -2f * f * n / depthRange;
                m[14] = -1f;
            }
            return m;
        }

        private float[] ComputeWorldToCamera()
        {
            Transform t = transform;
            Vector3 p = t.position;
            Quaternion q = t.rotation;
            // Rotation matrix R of q (normalised); view = Scale(1,1,-1) * R^T * Translate(-p).
            float len = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            float x = 0f, y = 0f, z = 0f, w = 1f;
            if (len > 1e-12f)
            {
                x = q.x / len;
                y = q.y / len;
                z = q.z / len;
                w = q.w / len;
            }
            float[] r = new float[9];
            r[0] = 1f - 2f * (y * y + z * z);
            r[1] = 2f * (x * y - z * w);
            r[2] = 2f * (x * z + y * w);
            r[3] = 2f * (x * y + z * w);
            r[4] = 1f - 2f * (x * x + z * z);
            r[5] = 2f * (y * z - x * w);
            r[6] = 2f * (x * z - y * w);
            r[7] = 2f * (y * z + x * w);
            r[8] = 1f - 2f * (x * x + y * y);
            float[] m = new float[16];
            for (int row = 0; row < 3; row++)
            {
                float sign = row == 2 ? -1f : 1f;
                // row of R^T = column of R
                float a0 = r[0 * 3 + row];
                float a1 = r[1 * 3 + row];
                float a2 = r[2 * 3 + row];
                m[row * 4 + 0] = sign * a0;
                m[row * 4 + 1] = sign * a1;
                m[row * 4 + 2] = sign * a2;
                m[row * 4 + 3] = -sign * (a0 * p.x + a1 * p.y + a2 * p.z);
            }
            m[15] = 1f;
            return m;
        }

        private static float[] Transform4(float[] m, float x, float y, float z, float w)
        {
            float[] r = new float[4];
            for (int row = 0; row < 4; row++)
            {
                r[row] = m[row * 4] * x + m[row * 4 + 1] * y + m[row * 4 + 2] * z + m[row * 4 + 3] * w;
            }
            return r;
        }

        private static float[] Dehomogenize(float[] v)
        {
            if (Math.Abs(v[3]) < 1e-20f)
            {
                return null;
            }
            return new[] { v[0] / v[3], v[1] / v[3], v[2] / v[3], 1f };
        }

        private static float[] ToArray(Matrix4x4 matrix)
        {
            float[] a = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    a[row * 4 + col] = matrix[row, col];
                }
            }
            return a;
        }

        private static Matrix4x4 ToMatrix(float[] a)
        {
            Matrix4x4 m = new Matrix4x4();
            if (a == null)
            {
                return m;
            }
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    m[row, col] = a[row * 4 + col];
                }
            }
            return m;
        }

        /// <summary>Gauss-Jordan inverse in double precision; null when singular.</summary>
        private static float[] Invert(float[] m)
        {
            double[,] a = new double[4, 8];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    a[row, col] = m[row * 4 + col];
                }
                a[row, 4 + row] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(a[pivot, col]) < 1e-15)
                {
                    return null;
                }
                if (pivot != col)
                {
                    for (int k = 0; k < 8; k++)
                    {
                        double tmp = a[col, k];
                        a[col, k] = a[pivot, k];
                        a[pivot, k] = tmp;
                    }
                }
                double div = a[col, col];
                for (int k = 0; k < 8; k++)
                {
                    a[col, k] /= div;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double factor = a[row, col];
                    if (factor == 0.0)
                    {
                        continue;
                    }
                    for (int k = 0; k < 8; k++)
                    {
                        a[row, k] -= factor * a[col, k];
                    }
                }
            }
            float[] result = new float[16];
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                {
                    result[row * 4 + col] = (float)a[row, 4 + col];
                }
            }
            return result;
        }
    }
}
