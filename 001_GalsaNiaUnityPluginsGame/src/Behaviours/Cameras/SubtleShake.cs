/*
 * Jitters the object's local rotation and position with Perlin noise each frame. A per-instance id
 * from a static counter makes the position noise differ between instances.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras{
public class SubtleShake : MonoBehaviour
{
	private static int currentId = 0;
	
	private float rotationTimeOffset = 0f;
	public float rotationSpeed = 0;
	public float rotationAmplitude = 0;
	
	private float positionTimeOffset = 0f;
	public float positionSpeed = 0;
	public float positionAmplitude = 0;
	
	private int id = 0;
	
	// Use this for initialization
	void Start ()
	{
		id = currentId++;
	}
	
	// Update is called once per frame
	void Update ()
	{
		rotationTimeOffset += Time.deltaTime * rotationSpeed;
		positionTimeOffset += Time.deltaTime * positionSpeed;
		
		// Noise in 0–1 maps to -1–1 and is then scaled: a sample of 0.75 gives 0.5, and times
		// amplitude 4 gives 2 degrees about Z.
		float rot = Mathf.PerlinNoise(0, rotationTimeOffset)*2-1;
		rot *= rotationAmplitude;
		
		transform.localEulerAngles = new Vector3(0,180,rot);
		
		float posX = Mathf.PerlinNoise(positionTimeOffset, id)*2-1;
		float posY = Mathf.PerlinNoise(id, positionTimeOffset)*2-1;
		
		transform.localPosition = new Vector3(posX*positionAmplitude,posY*positionAmplitude,0);
	}
}
}
