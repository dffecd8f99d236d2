/*
 * Drives a character preview scene. It disables the application's GUI camera, either at once or
 * when app initialization completes, and shows an on-screen menu for picking a light group,
 * toggling its background, choosing the active child character and playing its animations. Start
 * records the children and light groups and takes the last active one of each as current. In
 * Update, holding the right mouse button rotates and lifts the model, the wheel scales it and
 * Space hides the menu.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours{
public class CharacterPreviewBehaviour : MonoBehaviour {

	public GameObject lightSetup;

	List<GameObject> lightGroups;
	List<GameObject> children;

	bool mouseDown = false;
	Vector3 initialMousePosition;
	Vector3 initialPosition;
	float initialRotation;
	float scale = 1;

	GameObject currentChild;
	AnimationState currentState;
	GameObject currentLightgroup;

	bool backgroundOn = true;
	bool drawGUI = true;

	void Awake () {
		if(AbstractGameApplication.Instance == null) {
			AbstractGameApplication.AppInitComplete += this.OnAppInitComplete;
		} else {
			AbstractGameApplication.Instance.GuiSystem.GuiCamera.enabled = false;
		}
	}

	private void OnAppInitComplete()
	{
		AbstractGameApplication.Instance.GuiSystem.GuiCamera.enabled = false;
	}
	
	// Use this for initialization
	void Start () {

		children = new List<GameObject>();
		var count = transform.childCount;
		// If several children are active, the last one found becomes current.
		for(int i=0; i<count; i++) {
			var go = transform.GetChild(i).gameObject;
			children.Add(go);
			if(go.activeInHierarchy) {
				currentChild = go;
			}
		}

		if(lightSetup != null) {
			lightGroups = new List<GameObject>();
			count = lightSetup.transform.childCount;
			for(int i=0; i<count; i++) {
				var go = lightSetup.transform.GetChild(i).gameObject;
				lightGroups.Add(go);
				if(go.activeInHierarchy) {
					currentLightgroup = go;
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {

		if(Input.GetMouseButtonDown(1)) {
			mouseDown = true;
			initialMousePosition = Input.mousePosition;
			initialPosition = transform.position;
			initialRotation = transform.eulerAngles.y;
		}

		// One wheel axis unit adds 0.1 to the uniform scale; the MouseWheel axis must exist in the
		// input settings.
		scale += Input.GetAxis("MouseWheel")/10f;
		transform.localScale = new Vector3(scale, scale, scale);

		if(Input.GetMouseButtonUp(1)) {
			mouseDown = false;
		}

		if(Input.GetKeyDown(KeyCode.Space)) {
			drawGUI = !drawGUI;
		}
		
		if(mouseDown) {
			var diff = Input.mousePosition-initialMousePosition;
			// Offsets apply to the pose captured at press time rather than accumulating. Dragging
			// 90 pixels right turns the model to its initial angle minus 90 degrees, and dragging
			// a full screen height lifts it by one unit.
			transform.eulerAngles = new Vector3(0, initialRotation-diff.x, 0);
			transform.position = initialPosition+new Vector3(0, diff.y/Screen.height, 0);
		}
	}

	void OnGUI () {
		if(!drawGUI) {
			return;
		}

		var options = new GUILayoutOption[0];
		GUILayout.BeginVertical(options);

		GUILayout.Label("Leertaste zum ein- und ausblenden der GUI.");

		GUILayout.Label("Licht:");
		if(lightGroups != null) {
			foreach(var group in lightGroups) {
				if(GUILayout.Button(group.name, options)) {
					DeactivateAllLightSetups();
					group.SetActive(true);
					currentLightgroup = group;
				}
			}
		}

		backgroundOn = GUILayout.Toggle(backgroundOn, "Hintergrund Anzeigen");
		if(currentLightgroup) {
			// The first child of each light group serves as its background, so every group needs
			// at least one child.
			currentLightgroup.transform.GetChild(0).gameObject.SetActive(backgroundOn);
		}

		GUILayout.Label("Rechte Maustaste gedrückt halten\nzum Rotieren und Verschieben des Characters.");

		foreach(var child in children) {
			if(GUILayout.Button(child.name, options)) {
				DeactivateAllChildren();
				child.SetActive(true);
				currentChild = child;
			}
		}

		if(currentChild != null) {
			GUILayout.Label("Animationen:");
			if(currentChild.animation != null) {
				foreach(AnimationState state in currentChild.animation) {
					if(GUILayout.Button(state.clip.name, options)) {
						state.wrapMode = WrapMode.Loop;
						state.time = 0f;
						state.speed = 1f;
						currentChild.animation.clip = state.clip;
						// StopAll stops the other clips, so only the chosen one plays, looping
						// from time zero at normal speed.
						currentChild.animation.Play(state.clip.name,PlayMode.StopAll);
						currentState = state;
					}
				}
			}
		}
		if(currentState) {
			GUILayout.Label("Animationssteuerung:");
			GUILayout.Label("Geschwindigkeit:");
			currentState.speed = GUILayout.HorizontalSlider(currentState.speed, 0.0f, 2.0f, options);
		}
		
		GUILayout.EndVertical();
	}

	void DeactivateAllChildren () {
		foreach(var child in children) {
			child.SetActive(false);
		}
	}

	void DeactivateAllLightSetups () {
		// lightGroups is null without lightSetup; this is only reached from the OnGUI loop guarded
		// by that null check.
		foreach(var child in lightGroups) {
			child.SetActive(false);
		}
	}
}
}
