/*
 * Records an object's movement as a list of world positions and plays it back by moving the
 * object's Rigidbody2D along that path, with a LineRenderer showing the path. While
 * "RecordMovement" is on, FixedUpdate adds a point each time the object moves more than 0.1 from
 * the last one. Turning it off stores the list as text in the hidden "Path" property, and
 * PropertyUpdated decodes that text back into positions. RuntimeToggledLogic starts or stops
 * playback, and FixedUpdate then walks the segments at "Speed", looping or stopping at either end.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

public class KRecorderBehavior : KBehavior {
	private KObject joinObj;
	private Vector3 startPosition;
	private Quaternion startRotation;
	private Vector3 startScale;
	private Transform originalParent;
	private LineRenderer lineRenderer;
	private Color pathColor;

	/// <summary>
	/// Fraction, from 0 to 1, of the way from positions[pathIndex] to positions[pathIndex + 1].
	/// </summary>
	private float waypointRatio;
	private int pathIndex;
	private bool playing;

	private Vector3 lastPosition;
	private bool wasRecording;

	/// <summary>
	/// Recorded points in world coordinates; null until a path is recorded or decoded.
	/// </summary>
	private List<Vector3> positions;

	protected override void BehaviorSetup ()
	{
		// Reuses a LineRenderer already on the object, so running setup again does not add a
		// second one.
		if (gameObject.GetComponent<LineRenderer>() == null) {
			lineRenderer = gameObject.AddComponent<LineRenderer> ();
			Material pathMaterial = Resources.Load ("JointBehaviorLineMaterial", typeof(Material)) as Material;
			lineRenderer.material = pathMaterial;
		} else {
			lineRenderer = gameObject.GetComponent<LineRenderer> ();
		}

		attributeMask = BehaviorAttribute.Movement;
		behaviorName = "Move Recorder";
		behaviorClassName = "KRecorderBehavior";
		version = new int[] {2, 0, 0};

		AddCategoryIcon (behaviorClassName, "Behaviors/b_join.png");

		Dictionary<string, object> startPositionPropParam = new Dictionary<string, object> ();
		string[] startPositionPropOptions = { "Relative", "Absolute", "Relative Continuous" };
		startPositionPropParam.Add ("listMembers", startPositionPropOptions);

		Dictionary<string, object> endActionPropParam = new Dictionary<string, object> ();
		string[] endActionPropOptions = { "Loop", "Stop" };
		endActionPropParam.Add ("listMembers", endActionPropOptions);

		AddProperty ("StartPositionType", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_start_pos", startPositionPropOptions [1], startPositionPropParam));
		AddProperty ("EndActionType", new KProperty (KProperty.KPropertyGUI.List, behaviorName, "lbl_dsp_end_act", endActionPropOptions [0], endActionPropParam));

		Dictionary<string, object> joinToPropParam = new Dictionary<string, object> ();
		joinToPropParam.Add ("useSceneObjects", true);
		joinToPropParam.Add ("removeSelf", true);
		joinToPropParam.Add ("removeParent", true);

		AddProperty ("RecordMovement", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_rec_move", false));
		AddProperty ("ShowPathPlay", new KProperty (KProperty.KPropertyGUI.Bool, behaviorName, "lbl_dsp_show_run_path", false));

		Dictionary<string, object> propParam = new Dictionary<string, object> ();
		propParam.Add ("lowerBound", -5f);
		propParam.Add ("upperBound", 5f);
		propParam.Add ("stepSize", 0.1f);
		propParam.Add ("units", "m/s");


		AddProperty ("Speed", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_speed", 1f, propParam));

		// Holds the encoded path so the recording is kept with the other properties; FixedUpdate
		// fills it in when recording stops.
		AddProperty ("Path", new KProperty (KProperty.KPropertyGUI.Text, behaviorName, "lbl_dsp_path", null)); 
		GetProperty ("Path").showInInspector = false;

		Dictionary<string, object> propParamWidth = new Dictionary<string, object> ();
		propParamWidth.Add ("lowerBound", 0.01f);
		propParamWidth.Add ("upperBound", 0.1f);
		propParamWidth.Add ("stepSize", 0.01f);
		propParamWidth.Add ("units", "m");
		AddProperty ("PathWidth", new KProperty (KProperty.KPropertyGUI.Slider, behaviorName, "lbl_dsp_path_width", 0.01f, propParamWidth));

		AddProperty ("PathColor", new KProperty (KProperty.KPropertyGUI.Color, behaviorName, "lbl_dsp_color", Color.blue));

	}

	public void DrawLine ()
	{
		if (positions != null) {
			Vector3[] poses = positions.ToArray ();
			lineRenderer.sortingLayerName = "Lines";
			lineRenderer.startColor = (Color)GetProperty ("PathColor").value;
			lineRenderer.endColor = (Color)GetProperty ("PathColor").value;
			lineRenderer.startWidth = ((float)GetProperty ("PathWidth").value) * 10;
			lineRenderer.endWidth = ((float)GetProperty ("PathWidth").value) * 10;


			lineRenderer.positionCount = poses.Length;
			for (int i = 0; i < poses.Length; i++) {
				// Absolute paths and a path still being recorded are drawn at their recorded world
				// positions; in the relative modes each point is shifted by startPosition so the
				// path begins at the object.
				if (GetProperty ("StartPositionType").value.ToString () == "Absolute"
				   || (bool)GetProperty ("RecordMovement").value) {
					lineRenderer.SetPosition (i, poses [i]);
				} else {
					lineRenderer.SetPosition (i, poses [i] + startPosition);
				}

			}
		}

	}

	protected override void RuntimeToggledLogic ()
	{
		// Each toggle clears recording; if a recording was running, the next FixedUpdate sees
		// wasRecording and saves the path.
		SetProperty ("RecordMovement", false);
		if (!behaviorRunning) {
			lineRenderer.enabled = true;
			playing = false;
			pathIndex = 0;
			waypointRatio = 0;
		} else {
			if (positions == null) {
				return;
			}
			if (positions.Count == 0) {
				return;
			}
			if ((bool)GetProperty ("ShowPathPlay").value) {
				lineRenderer.enabled = true;
			} else {
				lineRenderer.enabled = false;
			}
			// Offset that moves the path's first point onto the object's current position, used by
			// the relative modes.
			startPosition = this.transform.position - positions [0];
			DrawLine ();
			playing = true;
			pathIndex = 0;
			waypointRatio = 0;
		}
	}

	void FixedUpdate ()
	{
		if (playing) {
			if (positions == null) {
				return;
			}
			if (positions.Count < 2) {
				return;
			}
			float dist = 1;
			Vector3 segment = Vector3.one;
			// With a negative speed the segment vector is reversed, but only its length is used,
			// and that is the same.
			if ((float)GetProperty ("Speed").value < 0) {
				if (pathIndex >= 0) {
					segment = positions [pathIndex] - positions [pathIndex + 1];
				}
			} else {
				if (positions.Count > 1) {
					segment = positions [pathIndex + 1] - positions [pathIndex];
				}
			}
			dist = segment.magnitude;

			// Adds distance travelled over segment length, with speed scaled by 10: at speed 1, a
			// segment 0.5 long and a step of 0.02 s, the ratio grows by 0.02 * 1 / 0.5 * 10 = 0.4
			// per step.
			waypointRatio += Time.deltaTime * (float)GetProperty ("Speed").value / dist * 10;
			// Any excess over 1 carries into the next segment; past the last segment, Stop ends
			// playback and Loop wraps to segment 0, with Relative Continuous re-anchoring the path
			// at the object so the next loop starts where this one ended.
			while (waypointRatio > 1) {
				waypointRatio--;
				pathIndex++;
				if (pathIndex > positions.Count - 2) {
					if ((string)GetProperty ("EndActionType").value == "Stop") {
						playing = false;
						pathIndex = 0;
						return;
					}
					pathIndex = 0;
					if ((string)GetProperty ("StartPositionType").value == "Relative Continuous") {
						startPosition = this.transform.position - positions [0];
						DrawLine ();
					}
				}
			}

			// The same for negative speed: walking back past segment 0 stops, or wraps to the last
			// segment, Count - 2, re-anchored on the path's last point.
			while (waypointRatio < 0) {
				waypointRatio++;
				pathIndex--;
				if (pathIndex < 0) {
					if ((string)GetProperty ("EndActionType").value == "Stop") {
						playing = false;
						pathIndex = 0;
						return;
					}
					pathIndex = positions.Count - 2;
					if ((string)GetProperty ("StartPositionType").value == "Relative Continuous") {
						startPosition = this.transform.position - positions [positions.Count - 1];
						DrawLine ();
					}
				}
			}

			// The body is made kinematic and both the Rigidbody2D and the transform are set to the
			// interpolated point.
			if (GetProperty ("StartPositionType").value.ToString () == "Absolute") {
				GetComponent<Rigidbody2D> ().isKinematic = true;
				GetComponent<Rigidbody2D> ().MovePosition (Vector3.Lerp (positions [pathIndex], positions [pathIndex + 1], waypointRatio));
				this.transform.position = Vector3.Lerp (positions [pathIndex], positions [pathIndex + 1], waypointRatio);
			} else {
				GetComponent<Rigidbody2D> ().isKinematic = true;
				GetComponent<Rigidbody2D> ().MovePosition (startPosition + Vector3.Lerp (positions [pathIndex], positions [pathIndex + 1], waypointRatio));
				this.transform.position = startPosition + Vector3.Lerp (positions [pathIndex], positions [pathIndex + 1], waypointRatio);
			}

		} else {
			// While not playing, the offset keeps following the object so a relative path stays
			// anchored to it.
			if (positions != null && positions.Count > 0) {
				startPosition = this.transform.position - positions [0];
			}
		}
		if ((bool)GetProperty ("RecordMovement").value) {
			// Starting a recording replaces any earlier path with a new list whose first point is
			// the current position.
			if (!wasRecording) {
				lastPosition = this.transform.position;
				wasRecording = true;
				positions = new List<UnityEngine.Vector3> ();
				lastPosition = this.transform.position;
				positions.Add (this.transform.position);
				DrawLine ();

			}
			// Points 0.1 or less from the last stored one are skipped, so consecutive recorded
			// points are more than 0.1 apart.
			if ((this.transform.position - lastPosition).magnitude > 0.1f) {
				lastPosition = this.transform.position;
				positions.Add (this.transform.position);
				DrawLine ();
			}
		} else if (wasRecording) {
			wasRecording = false;
			DrawLine ();
			SetProperty ("Path", EncodePath (positions));

		}


	}

	public override void PropertyUpdated (string propertyName)
	{
		if (propertyName == "PathColor") {
			pathColor = (Color)GetProperty ("PathColor").value;
			DrawLine ();
		}

		if (propertyName == "Path") {
			if (GetProperty ("Path").value != null) {
				positions = DecodePath ((string)GetProperty ("Path").value);
			}

		}

		if (propertyName == "PathWidth") {
			lineRenderer.startWidth = ((float)GetProperty ("PathWidth").value) * 10;
			lineRenderer.endWidth = ((float)GetProperty ("PathWidth").value) * 10;
		}

	}

	/// <summary>
	/// Writes each point as "x,y,z|" with invariant-culture numbers, so a decimal separator never
	/// clashes with the commas; two points give "1,2,0|3.5,4,0|", ending in a separator.
	/// </summary>
	public string EncodePath (List<Vector3> path)
	{
		string result = string.Empty;
		foreach (Vector3 vec in path) {
			result += vec.x.ToString (CultureInfo.InvariantCulture) + "," + vec.y.ToString (CultureInfo.InvariantCulture) + "," + vec.z.ToString (CultureInfo.InvariantCulture);
			result += "|";
		}

		return result;
	}

	public List<Vector3> DecodePath (string str)
	{
		string[] poses = str.Split ('|');

		List<Vector3> result = new List<Vector3> ();

		// The trailing separator leaves an empty last element after Split, which the loop bound
		// skips: "1,2,0|3.5,4,0|" splits into three parts and yields two vectors.
		for (int i = 0; i < poses.Length - 1; i++) {
			string[] vecs = poses [i].Split (',');

			result.Add (new Vector3 (float.Parse (vecs [0], CultureInfo.InvariantCulture.NumberFormat), float.Parse (vecs [1], CultureInfo.InvariantCulture.NumberFormat), float.Parse (vecs [2], CultureInfo.InvariantCulture.NumberFormat)));
		}

		return result;
	}


	public void JoinTo (KSceneObject obj)
	{
		SetProperty ("Join To", obj);
	}

	public void UnJoin ()
	{
		SetProperty ("Join To", null);
	}

	protected override void OnBehaviorRemoved ()
	{
		// Removing the behavior also removes the path line, clears "Join To" and lets the scene
		// object be duplicated again.
		Destroy (gameObject.GetComponent<LineRenderer> ());
		UnJoin ();
		gameObject.GetComponent<KSceneObject> ().AllowNewDuplication = true;
	}
}
