/*
 * GUI root that draws its child elements into a camera. It keeps two rectangles: the screen rect,
 * the virtual GUI coordinate space sized by SetScreenDimensions, and the target rect, the camera
 * pixel area it maps onto, which defaults to the camera's full pixel size. Render asks each child
 * to draw with this screen as target; children call Draw, which converts their GUI corners into
 * world points and submits the mesh with Graphics.DrawMesh on the camera's layer. The conversions
 * divide by Width and Height, so screen dimensions must be set before drawing.
 */
using System;
using UnityEngine;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.UnityPlugins.Game.GUI;

namespace GalsaNia.UnityPlugins.Game.GUI {
	public class Screen : AbstractGuiElement, IGuiRenderTarget {

		private int _guiLayer;
		private Camera _cam;
		private Rect _targetRect;
		private Rect _screenRect;

		public Screen(IGuiSystem context, Camera cam)
			: base("") {
			this._owner = context;
			this._cam = cam;
			SetDefaulTargetRect();

			//determine the specific guilayer for this screen
			for (int layer = 0; layer < 32; layer++) {
				// Matches only when the culling mask is exactly one layer bit, for example mask
				// 256 gives layer 8; any other mask leaves _guiLayer at 0.
				if ((1 << layer) == cam.cullingMask) {
					_guiLayer = layer;
					break;
				}
			}
		}

		public void SetScreenDimensions(int width, int height) {
			_screenRect = new Rect(0, 0, width, height);
		}

		/// <summary>
		/// Keeps the target's aspect ratio, for example a 1920x1080 target and height 720 give
		/// width 1280.
		/// </summary>
		public void SetScreenDimensions(int height) {
			int width = (int)(height * (TargetRect.width / TargetRect.height));
			SetScreenDimensions(width, height);
		}

		public void SetTargetRect(Rect targetRect) {
			_targetRect = targetRect;
		}

		public void SetTargetRect(Rect targetRect, float scaleFactor) {
			_targetRect = new Rect(targetRect.xMin * scaleFactor, targetRect.yMin * scaleFactor,
				targetRect.width * scaleFactor, targetRect.height * scaleFactor);
		}

		public void SetDefaulTargetRect() {
			_targetRect = new Rect(0, 0, _cam.pixelWidth, _cam.pixelHeight);
		}

		/// <summary>
		/// Rect's min and max setters adjust width and height, so the result spans exactly the
		/// given edges.
		/// </summary>
		public void SetTargetRect(int xMin, int yMin, int xMax, int yMax) {
			_targetRect.xMin = xMin;
			_targetRect.yMin = yMin;
			_targetRect.xMax = xMax;
			_targetRect.yMax = yMax;
		}

		public Rect TargetRect {
			get { return _targetRect; }
		}

		public override Rect ScreenRect {
			get { return _screenRect; }
		}

		public int Width {
			get { return (int)_screenRect.width; }
			set { _screenRect.width = value; }
		}

		public int Height {
			get { return (int)_screenRect.height; }
			set { _screenRect.height = value; }
		}

		public void Render() {
			foreach (AbstractGuiElement child in Children) {
				child.Draw(this);
			}
		}

		/// <summary>
		/// Each GUI corner is mapped to target pixels and then to world space. The mesh is scaled
		/// so that its bounds span the world distance between the corners, and its origin is placed
		/// at the top-left point.
		/// </summary>
		public void Draw(Mesh mesh, Material material, Vector2 topLeft, Vector2 bottomRight, Bounds bounds, int zDepth) {
			// calculate new world coordinates
			Vector3 topLeftV = new Vector3(topLeft.x, topLeft.y);
			Vector3 topLeftW = _cam.ScreenToWorldPoint(ScreenToTarget(topLeftV));
			Vector3 bottomRightV = new Vector3(bottomRight.x, bottomRight.y);
			Vector3 bottomRightW = _cam.ScreenToWorldPoint(ScreenToTarget(bottomRightV));

			// calculate local matrix transformation
			float xScale = Math.Abs(topLeftW.x - bottomRightW.x) / bounds.size.x;
			float yScale = Math.Abs(topLeftW.y - bottomRightW.y) / bounds.size.y;
			// Places the mesh one unit past the near clip plane plus zDepth, corrected by the
			// mesh's centre depth, so a larger zDepth is drawn farther back.
			topLeftW.z = _cam.nearClipPlane + 1f + zDepth - mesh.bounds.center.z;

			// create result matrix
			Matrix4x4 com = Matrix4x4.TRS(topLeftW, Quaternion.identity, new Vector3(xScale, yScale, 1f));

			// draw mesh on screen
			Graphics.DrawMesh(mesh, com, material, _guiLayer, _cam);
		}

		public void Draw(Mesh mesh, Material material, Vector2 topLeft, Vector2 bottomRight, int zDepth) {
			Draw(mesh, material, topLeft, bottomRight, mesh.bounds, zDepth);
		}

		public Vector3 ScreenToTarget(Vector3 screenPos) {
			// Flips y because GUI coordinates grow downward. For example, a 1920x1080 target at
			// 0,0 with a 1280x720 screen maps 640,360 to 960,540.
			float newX = _targetRect.x + screenPos.x * (_targetRect.width / Width);
			float newY = _cam.pixelHeight - _targetRect.y - (screenPos.y * (_targetRect.height / Height));
			return new Vector3(newX, newY);
		}

		public Vector3 TargetToScreen(Vector3 targetPos) {
			// Exact inverse of ScreenToTarget, turning 960,540 back into 640,360 in the same
			// example.
			float newX = (targetPos.x - _targetRect.x) / (_targetRect.width / Width);
			float newY = -(targetPos.y - _cam.pixelHeight + _targetRect.y) / (_targetRect.height / Height);
			return new Vector3(newX, newY);
		}

		public Vector3 UVToScreen(Vector3 uv) {
			// UV 0 to 1 is scaled to camera pixels first and then converted into GUI screen
			// coordinates.
			float newX = uv.x * _cam.pixelWidth;
			float newY = uv.y * _cam.pixelHeight;

			return TargetToScreen(new Vector2(newX, newY));
		}
	}
}
