/*
 * Editor gizmo that draws a short line along each vertex normal of this object's mesh while the
 * object is selected. A SkinnedMeshRenderer is baked into a new mesh so that the current pose is
 * shown; otherwise the MeshFilter's shared mesh is used. Vertices and normals are converted from
 * local to world space before drawing.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Util
{
	/// <summary>
	/// Zeigt an Hand eines Meshes an den Vertices Linien, die die Normalrichtungen anzeigen.
	/// Muss auf GameObject mit Mesh platziert werden.
	/// </summary>
	[ExecuteInEditMode]
    public class NormalViewer : MonoBehaviour
    {
		/// <summary>
		/// Scale factor for the lines. The world-space normal keeps the object's scale, so the
		/// drawn length is this value times the scaled normal length.
		/// </summary>
		public float normalSize = 0.05f;

		public void OnDrawGizmosSelected()
		{
			Mesh m = null;
			var r = GetComponent<SkinnedMeshRenderer>();
			if (r != null)
			{
				m = new Mesh();
				r.BakeMesh(m);
			}
			var locator = GetComponent<MeshFilter>();
			if (m == null && locator != null)
			{
				m = locator.sharedMesh;
			}

			if (m == null)
			{
				Debug.LogWarning("No Mesh found");
				return;
			}
            // Vertex data can only be read from meshes marked readable, so drawing stops here with
            // a warning.
            if (!m.isReadable)
            {
                Debug.LogWarning("Mesh is not readable");
                return;
            }
			var trans = gameObject.transform.localToWorldMatrix;
			var loopTo = m.vertices.Length - 1;
			for (int i = 0; i <= loopTo; i++)
			{
                Vector3 baseVertex = m.vertices[i];
				var normVertex = m.normals[i];
				var position = trans.MultiplyPoint(baseVertex);
				// MultiplyVector ignores translation, so the normal is rotated and scaled but not
				// moved.
				var normal = trans.MultiplyVector(normVertex);
                Gizmos.DrawLine(position, position + normal * normalSize);
			}
		}
	}
}
