using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.GUI.Interaction;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.PickingHelper
{
/// <summary>
/// Moves controller focus between pickable GUI elements by screen position.
/// </summary>
public class DirectionalPicking
{
	public class Pickable
	{
		private Drawable _pickable;
		private Vector2 _offset = Vector2.zero;


		public Drawable Drawable
		{
			get { return _pickable; }
		}

		public Pickable(Drawable pickable)
		{
			_pickable = pickable;				
		}
		public Pickable(Drawable pickable, Vector2 offset)
			: this(pickable)
		{
			_offset=offset;
		}

		public Vector2 Point
		{
			get { 


				// Centre-aligned elements use their rect centre and others their top-left, so
				// mixed layouts compare different anchor points.
				var center = _pickable.HOrigin == Container.HorizontalAlignment.Center? _pickable.ScreenRect.center : _pickable.ScreenTopLeft;
				return center+_offset; 
			}
		}
	}

	public enum YDirection
	{
		Up = -1,
		Down = 1
	}
	public enum XDirection
	{
		Left = -1,
		Right = 1
	}

	/// <summary>
	/// Scales the primary-axis comparison so that it outranks the secondary axis, whose CompareTo
	/// is at most 1 in size.
	/// </summary>
	public const int DOMINACE_COEFFICIENT = 1000;
	
	private List<Pickable> _xSorted=new List<Pickable>();
	private List<Pickable> _ySorted=new List<Pickable>();
	private Pickable _origin;

	public void Clear ()
	{
		_origin = null;
		_xSorted.Clear();
		_ySorted.Clear();
	}

	public void CollectPickables(AbstractGuiElement root, Drawable origin, float xOffset = 0)
	{
		foreach (Drawable pickable in GetPickables(root.Children))
		{
			Add(pickable, origin, xOffset);
		}
	}

	private IEnumerable<Drawable> GetPickables(IEnumerable<AbstractGuiElement> elements)
	{ 
		foreach (var element in elements)
		{
			// Only visible, pickable and clickable or interactive elements qualify, but children
			// are searched even when the parent does not qualify.
			if (element is Drawable && (element as Drawable).Visible && (element as Drawable).Pickable)
			{
				if ((element as Drawable).Clickable || element is IInteractable)
				{
					yield return element as Drawable;
				}
			}
			foreach (var child in GetPickables(element.Children))
			{
				yield return child;
			}
		}
	}
	
	private void Add(Drawable drawable, Drawable origin, float xOffset=0)
	{
		// xOffset shifts every candidate's point, including the origin's.
		var pickable = new Pickable(drawable, new Vector2(xOffset,0));
		if(drawable==origin)
		{
			_origin = pickable;
		}
		_xSorted.Add(pickable);
		_ySorted.Add(pickable);
	}
	
	public Drawable Left()
	{
        return NextX(XDirection.Left);
	}

	public Drawable Right()
	{
        return NextX(XDirection.Right);
	}
	
	public Drawable Up() {
		return NextY(YDirection.Up);
	}
	
	public Drawable Down() {
		return NextY(YDirection.Down);
	}

    /// <summary>
    /// Returns the next widget in the given direction or null if there is no neighbor
    /// </summary>
    private Drawable NextX(XDirection direction)
	{
        // The list is re-sorted on each move because elements may have moved since they were
        // collected.
        _xSorted.Sort((a, b) => (DOMINACE_COEFFICIENT * a.Point.x.CompareTo(b.Point.x)) + a.Point.y.CompareTo(b.Point.y));
		return _NextNear(_xSorted, _origin, (int)direction, true);
	}
	
	private Drawable NextY(YDirection direction)
	{
        _ySorted.Sort((a, b) => (DOMINACE_COEFFICIENT * a.Point.y.CompareTo(b.Point.y)) + a.Point.x.CompareTo(b.Point.x));
		return _NextNear(_ySorted, _origin, (int)direction, false);
	}

    /// <summary>
    /// finds the nearest widget in the given list
    /// </summary>
    private Drawable _NextNear(List<Pickable> possibles, Pickable origin, int delta,bool axxis)
    {
		
        	// An origin that is not in the list gives -1; a Right step then lands on 0 and returns
        	// the first element.
        	int current = possibles.IndexOf(origin);
        	current += delta;
        	if (current >= 0 && current < possibles.Count)
        	{
            	if (origin == null)
            	{
                	return possibles[0].Drawable;
            	}
				Pickable next = null;
            	for (int i = current; i >= 0 && i < possibles.Count; i += delta)
            	{
					if(possibles[i].Drawable is IInteractable)
					{
						if(!(possibles[i].Drawable as IInteractable).IsPickable())
						{
							continue;
						}
					}
					// Candidates on the same column or row as the origin are skipped, so a move
					// always changes the coordinate on that axis.
					if (axxis ? !origin.Point.x.Equals(possibles[i].Point.x) : !origin.Point.y.Equals(possibles[i].Point.y))
					{
						// Among the candidates in the step direction, the nearest one by
						// straight-line distance wins, not the next in sort order.
						if (next == null || Vector2.Distance (origin.Point, possibles[i].Point) < Vector2.Distance (origin.Point, next.Point)) 
						{
							next = possibles[i];
						}
					}

            	}
				if (next != null) 
				{
					return next.Drawable;	
				}


        	}
        	return null;

    }

    internal Drawable BestFit(Vector2 mainVector)
    {
		
		// Flips y so that a stick's up direction matches screen y, which grows downward.
		mainVector.y = mainVector.y * -1;
		// Requires _origin to be set; RateBestFit reads its point.
		var result = _ySorted.Where (p => p != _origin).OrderByDescending (pick=>RateBestFit(mainVector, pick)).FirstOrDefault();
		if(result != null)
		{
			return result.Drawable;
		}
		return null;
    }

    private float RateBestFit(Vector2 mainVector, Pickable candidate)
    {
		var targetDirection = mainVector.normalized;
		var currentDirection = (candidate.Point - _origin.Point);

		//we have a line measurement (euclid.distance) and a try to find the directional neigbor.
		//therefore we have to add the "distance" (euclid.distance not actual IRL distance) in a meaningfull way
		//this results in an inifite error if thereis an overlap.
		//therefore we add the Sqrt but add 1 first

		var score = Vector3.Dot (targetDirection, currentDirection.normalized);

		// Dividing by 1 + sqrt(distance) favours near elements; at distance 0 the direction is a
		// zero vector and gives a score of 0, with no division by zero. Distance 16 with dot 1
		// scores 0.2.
		score = score/ (1+Mathf.Sqrt (currentDirection.magnitude));
		                  
		return score;
    }



}
}
