/*
 * Drives a character's facial bones from expression poses loaded from a binary asset. AsyncAwake
 * parses per-bone matrices into a reference pose plus numbered expression poses, then turns the
 * expressions into deltas from the reference, yielding across frames when its time budget runs
 * out; until it finishes, Update and LateUpdate do nothing. Each Update turns the speaker's audio
 * level, the selected emotion, a blink timer and the hair switch into ExpressionWeights slots.
 * LateUpdate then resets forced bones to the reference and layers every positively weighted
 * expression onto the bones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using Debug = UnityEngine.Debug;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using UnityEngine;
using Math = System.Math;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[Obsolete("DEPRECATED - DONT USE IN BOUT2")]
	[AddComponentMenu("GalsaNia/Character/Facial Expression")]
	public class FacialExpressionController : MonoBehaviour {
		/// <summary>
		/// Each frame record in the binary source holds nine rotation entries, three translation
		/// entries and three scale entries, so a skipped frame is 60 bytes.
		/// </summary>
		private const int BLOCK_SIZE = 15; // number of floats

		/// <summary>
		/// One selectable mood: Weight is the level it ramps to when selected, and CurrentWeight is
		/// the level reached so far.
		/// </summary>
		[Serializable]
		public class Emotion
		{
			public string Name;
			/// <summary>
			/// Index of the first of four mouth slots in ExpressionWeights; when it is positive,
			/// the slot just before it carries the mood's neutral base.
			/// </summary>
			public int KeyframeShift;
			public float Weight;
			public float CurrentWeight;
		}
		public List<Emotion> Emotions = new List<Emotion>();

		public TextAsset ExpressionSource;

		public List<string> _boneBlackList = new List<string>();		// which bones do not move when talking
		private List<BonePoses> _expressions = new List<BonePoses>();	// 7-21 bones for each of 6 expressions
		private BonePoses _reference = new BonePoses();					// 54 bones of identity, for Facial Auto rig, decomposed from matrix to quaternion, convert expression frames (global coord) to local coord, then take difference from ref local
		public List<string> _boneForceRefList = new List<string>();		// which part of reference pose need to be forced
		public List<float> ExpressionWeights = new List<float>();		// only non-zero weights will be applied to bone poses, some weights can control half of a bone pose
		public bool DoSetExpression = true;								// the master switch
		public bool DoTalk = true;										// wave head, jaws member of expressions
		public bool DoBlink = true;										// eye blinking, 
		public bool DoEyeMotion = true;									// eyes look somewhere, not working yet
		public bool DoHairFix = true;									// hair color fitting
		public bool DoHeadMotion = true;								// subtle move of head around an idle position
		public bool DoForceReference;									// bones should be using the reference, not the expression

		public FacialExpressionController.Emotion _currentEmotion;
		public GalsaNia.UnityPlugins.Game.Behaviours.Character.ISpeachProvider Speaker;

		public bool PauseUpdates;		// a flag for character preview, speed up immediate preview by pausing updateloop
		public float MoodSpeed = 5;		// smooth transition between emotion expressions
		public float SpeakSpeed = 3;	// the speed of left/right head wave 
		public float BlinkSpeed = 1;	// eye blink speed
		public float BlinkFrequency = 0.05f;	// eye blink frequency
		public float SpeakStyle = 3;	// a 4th power steepness of wave
		public string CurrentEmotion = "";// quick preview, adjust in editor
				
		private bool _initialized;

		/// <summary>
		/// True when the level from the last Update is above zero; levels at or below the dead zone
		/// pass through Normalize unchanged, so any positive level counts.
		/// </summary>
		public bool IsTalking
		{
			get
			{
				return _talkLevel > 0;
			}
		}
		
		/// <summary>
		/// Only stores the name; Update looks it up by exact match and falls back to the first
		/// emotion when none matches.
		/// </summary>
		public void SetEmotion(string emotion)
		{
			this.CurrentEmotion = emotion;
		}
		
		/// <summary>
		/// Loud levels are divided by the larger of the peak and three times the running average.
		/// Example: with an average of 0.1 and a peak of 0.2 after this sample, a level of 0.15
		/// gives 0.15 / max(0.2, 0.3) = 0.5.
		/// </summary>
		public float Normalize(float currentTalkLevel)
		{
			double dead = 0.05;
			if (currentTalkLevel > dead)
			{
				_sampleSum += currentTalkLevel;
				_sampleCount++;
				DEBUG_SpeachAvgRms = _sampleSum / _sampleCount;
				DEBUG_SpeachMaxRms = Math.Max(currentTalkLevel, DEBUG_SpeachMaxRms);
				return currentTalkLevel / Mathf.Max(DEBUG_SpeachMaxRms, (3*DEBUG_SpeachAvgRms));
			}
			
			// At or below the 0.05 dead zone the statistics restart: the average is kept as a
			// single seed sample and the peak drops to it, so the next utterance is scaled against
			// past loudness without old peaks.
			_sampleCount = 1;
			_sampleSum = DEBUG_SpeachAvgRms;
			DEBUG_SpeachMaxRms = DEBUG_SpeachAvgRms;
			return currentTalkLevel;
		}
		
		/// <summary>
		/// Requires AsyncAwake to have finished and, once expressions exist, a non-null Speaker,
		/// since its level is read every frame.
		/// </summary>
		public void Update()
		{
			if (!_initialized)
				return;

			if (PauseUpdates)
				return;
			
			// no expressions loaded
			if (ExpressionWeights.Count == 0)
				return;
			
			float t = Time.time;	
			float dt = Time.deltaTime;
			
			_talkLevel = Normalize(Speaker.GetCurrentAudioLevel());
			
			// create expression control values
			float jawOpen = Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(Mathf.Sin(t * 4 * SpeakSpeed + 0)), SpeakStyle));
			// The four mouth waves share one sine of angle t*4*SpeakSpeed, shifted by quarter
			// periods, so at most two are non-zero at once. Each positive half is raised to
			// SpeakStyle; with SpeakStyle 3, a sine of 0.5 becomes 0.125.
			float jawClose = Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(Mathf.Sin(t * 4 * SpeakSpeed + Mathf.PI / 2)), SpeakStyle));
			float roll = Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(Mathf.Sin(t * 4 * SpeakSpeed + Mathf.PI)), SpeakStyle));
			float unRoll = Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(Mathf.Sin(t * 4 * SpeakSpeed + (3 * Mathf.PI / 2))), SpeakStyle));
			
            // With no emotions configured, a "Default" entry with Weight 1 and KeyframeShift 0 is
            // created, so the lookup below always finds an element.
            if (Emotions.Count == 0)
            {
                var defaultEmotion = new Emotion();
                defaultEmotion.Name = "Default";
                defaultEmotion.Weight = 1;
                Emotions.Add(defaultEmotion);
            }
			
			// search emotion
			var nextEmotion = Emotions.Find (emo => emo.Name == CurrentEmotion);
            if (nextEmotion == null)
                nextEmotion = Emotions[0];
			
			// evaluate weight of all other emotions 
			foreach(var emotion in Emotions)
			{
				// Only the selected emotion targets its Weight and the others fade to zero. Each
				// step is capped at dt*MoodSpeed: dt 0.02 and MoodSpeed 5 allow 0.1 per frame, so
				// a switch from 0 to 1 takes ten frames, and the result stays within 0..Weight.
				float targetWeight = (emotion == nextEmotion) ? emotion.Weight : 0;
				float currentWeight = emotion.CurrentWeight;
				if (currentWeight != targetWeight)
				{
					float delta = Mathf.Clamp(targetWeight - currentWeight, -dt * MoodSpeed, dt * MoodSpeed);
					currentWeight = Mathf.Clamp(currentWeight + delta, 0, emotion.Weight);
					emotion.CurrentWeight = currentWeight;
				}
				
				// clear expression weights of this mood 
				
				// by default the mouth shapes are stored before the mood shape 
				for (int i = emotion.KeyframeShift-1; i <= 4; ++i)
				{
					// Zeros the slots from KeyframeShift-1 (never below 0) through 4 for every
					// emotion, so a faded mood leaves no mouth weight behind; the blink and hair
					// slots above 4 are not touched here.
					if (i>=0)
						ExpressionWeights[i] = 0;
				}
			}
			
			// evaluate audio level
			if (DoTalk)
			{
				// sum eaverything to one expression
				foreach(var emotion in Emotions) 
				{
					// ExpressionWeights must have at least shift+4 entries, or the writes below
					// throw.
					int shift = emotion.KeyframeShift;
										
					// check active emotion level
					if (emotion.CurrentWeight > 0)
					{
						// compute emotion contribution
						float level = _talkLevel * emotion.CurrentWeight;
						
                        ExpressionWeights[shift] = level * jawOpen;
                        ExpressionWeights[1 + shift] = level * jawClose;
                        ExpressionWeights[2 + shift] = level * roll;
                        ExpressionWeights[3 + shift] = level * unRoll;
						
						// is there a neutral emotion base?
                        if (shift > 0)
                        {
                            // The neutral base gets what the mouth shapes leave of the mood.
                            // Example: CurrentWeight 1, level 0.5 and wave values summing to 0.6
                            // give 1 - 0.3 = 0.7.
                            ExpressionWeights[shift - 1] = emotion.CurrentWeight - level * (jawOpen + jawClose + roll + unRoll);
                        }
					}
				}
			}
			
			// blink eyes
			if (DoBlink)
			{
				// _eyeBlink grows by BlinkSpeed per second and restarts at a random value in
				// -BlinkSpeed..0 once it exceeds BlinkSpeed/BlinkFrequency, so with the defaults
				// one blink happens about every 20 seconds.
				_eyeBlink += Time.deltaTime * BlinkSpeed;
				if (_eyeBlink*BlinkFrequency > BlinkSpeed)
					_eyeBlink = -Random.value * BlinkSpeed;
				// The blink ramps up between timer values 0.05 and 0.25 (j goes from 0 to 1) and
				// back down to 0 by about 0.583 (k). Example: a timer of 0.15 gives k 1 and j 0.5,
				// a half-closed eye.
				float k = Mathf.Min(1, Mathf.Max(1 - (_eyeBlink - 0.25f) * 3, 0));
				float j = Mathf.Min(1, Mathf.Max((_eyeBlink - 0.05f) * 5, 0));
				float blink = k * j;
				
				// Slot 6 is the blink shape; it exists only when at least seven expressions were loaded.
				if (ExpressionWeights.Count > 6)
					ExpressionWeights[6] = blink;
			}
			
			// fix hair color
			if (DoHairFix && ExpressionWeights.Count > 7)
				ExpressionWeights[7] = 1;
			else if (!DoHairFix && ExpressionWeights.Count > 7)
				ExpressionWeights[7] = 0;
		}

		public void LateUpdate()
		{
			if (!_initialized)
				return;

			if (DoSetExpression)
			{
				// reset bones to reference state
				PrepareBones();
				
				_NumBoneModifications = 0;
				
				// slightly optimized -> only modify bones if the weight is > 0
				int len = Math.Min(_expressions.Count, ExpressionWeights.Count);
				// Only indices present in both lists are applied, and weights at zero or below are
				// skipped.
				for (int i = 0; i < len; ++i)
				{
					if (ExpressionWeights[i] > 0)
						AddExpression(_expressions[i], ExpressionWeights[i]);
				}
			}
		}

		private void PrepareBones()
		{
			// With DoForceReference every referenced bone is restored; otherwise only the bones
			// named in _boneForceRefList are, and other bones keep whatever pose they have when
			// expressions are added on top.
			if (DoForceReference)
			{	// in case expressions comes with reference off-set in bone poses 
				SetReference();
				return;
			}
			
			// set bones in blacklist to Referene frame  
			foreach(var key in _boneForceRefList)
				SetReference(key);
		}

		/// <summary>
		/// Restores one bone's local position, rotation and scale from the reference frame; unknown
		/// names and frames without a target are ignored.
		/// </summary>
		private void SetReference(string boneName)
		{
			if (_reference.ContainsKey(boneName))
			{

	            var frame = _reference[boneName];
                if (frame.Target == null)
				{
	                return;
				}
	            frame.Target.localPosition = frame.Position;
	            frame.Target.localRotation = frame.Rotation;
	            frame.Target.localScale = frame.Scale;
	        }
		}
		
		private void SetReference()
		{
			foreach (var key in _reference)
			{
                if (key.Value.Target == null)
				{
                    continue;
				}
                key.Value.Target.localPosition = key.Value.Position;
                key.Value.Target.localRotation = key.Value.Rotation;
                key.Value.Target.localScale = key.Value.Scale;	
			}
		}

		private int _NumBoneModifications;

		/// <summary>
		/// Applies one expression additively: position gains a weighted offset and rotation is
		/// multiplied by a partial rotation from identity. Scale, unlike the others, is
		/// interpolated from the bone's current scale toward the frame's scale rather than added.
		/// </summary>
		private void AddExpression(BonePoses poses, float weight)
		{
			foreach(var item in poses)
			{
				if (item.Value.Target == null)
				{
					continue;
				}
				// Example: weight 0.5 and a stored offset of (0, 0.02, 0) move the bone by (0,
				// 0.01, 0).
				Vector3 tp = Vector3.Lerp(Vector3.zero, item.Value.Position, weight);
				Quaternion tr = Quaternion.Slerp(Quaternion.identity, item.Value.Rotation, weight);
				Vector3 ts = Vector3.Lerp(item.Value.Target.localScale, item.Value.Scale, weight);

				item.Value.Target.localPosition += tp;
				item.Value.Target.localRotation *= tr;
				item.Value.Target.localScale = ts;

				_NumBoneModifications++;
			}
		}

	    /// <summary>
	    /// Coroutine that loads the expression source; it must be run to completion, since
	    /// _initialized, which gates Update and LateUpdate, is set only at its end. A missing
	    /// source only marks the component initialized and leaves _expressions empty, so LateUpdate
	    /// applies nothing.
	    /// </summary>
	    public IEnumerator AsyncAwake(Stopwatch frameTimer, int frameLoadDuration, bool forceGC)
	    {
	        if (this.ExpressionSource == null)
	        {
	            _initialized = true;
	            yield break;
	        }
			
	        using (var br = new BinaryReader(new MemoryStream(this.ExpressionSource.bytes)))
	        {
	            // Parsing must finish before localizing, because localizing subtracts the
	            // reference frames that Parse fills in; yields from both are forwarded so the
	            // caller waits on the same frames.
	            var parser = Parse(br, frameTimer, frameLoadDuration);
				while (parser.MoveNext()) { yield return parser.Current; }
				
	            var locator = LocalizeExpressons(frameTimer, frameLoadDuration);
	            while (locator.MoveNext()) { yield return locator.Current; }
	        }
			
	        if(forceGC)
			{ 
				GC.Collect();
	            GC.WaitForPendingFinalizers();
			}
			
	        _initialized = true;
	        yield break;
	    }

	    /// <summary>
	    /// Turns each expression frame into a delta from its reference frame (position minus
	    /// reference position, and rotation as inverse reference times expression), which
	    /// AddExpression then layers onto the bone.
	    /// </summary>
	    private IEnumerator LocalizeExpressons(Stopwatch frameTimer, int frameLoadDuration)
	    {
	        foreach (var expression in _expressions)
	        {
	            // compare all frames to identity
	            foreach (var pose in expression)
	            {
	                // When the stopwatch passes frameLoadDuration milliseconds, work pauses until
	                // the end of the frame and the budget restarts.
	                if (frameTimer.ElapsedMilliseconds > frameLoadDuration)
	                {
	                    yield return new WaitForEndOfFrame();
	                    frameTimer.Reset();
	                    frameTimer.Start();
	                }
					
	                var expFrame = pose.Value;
	                if (expFrame.Target == null)
	                {
	                    continue;
	                }
	                // Every bone in an expression needs a reference frame; Parse creates both from
	                // the same bone record.
	                var refFrame = _reference[pose.Key];
					
	                expFrame.Position -= refFrame.Position;
	                expFrame.Rotation = Quaternion.Inverse(refFrame.Rotation) * expFrame.Rotation;
					
	                // Frames that move less than 0.001 and whose rotation w is exactly 1 count as
	                // identity; clearing their Target makes AddExpression skip them.
	                bool hasTranslation = expFrame.Position.magnitude > 0.001f;
	                bool hasRotation = expFrame.Rotation.w != 1;

	                if (!hasTranslation && !hasRotation)
	                {
	                    LogFrame(expFrame.Position, expFrame.Rotation);
	                    // disable bone poses that are identity, prevent next frame from copying bone pose
	                    expFrame.Target = null;
	                }
	            }
	        }
	    }

	    /// <summary>
	    /// Index -1 selects the reference pose. Any other index selects an expression, adding one
	    /// pose and one zero weight at a time until _expressions has i+1 entries; for example,
	    /// index 3 on empty lists adds four of each.
	    /// </summary>
	    private Frame GetFrame(int i, string boneName)
		{
			if (i == -1)
			{
				if (!_reference.ContainsKey(boneName))
					_reference[boneName] = new Frame();
				
				return _reference[boneName];
			}
			
			while (_expressions.Count < i + 1)
			{
				_expressions.Add(new BonePoses());
				ExpressionWeights.Add(0);
			}
			
			if(!_expressions[i].ContainsKey(boneName))
				_expressions[i][boneName] = new Frame();
			return _expressions[i][boneName];		
		}
		
	    /// <summary>
	    /// Binary layout: an int32 bone count, then per bone an int32 name length, that many chars,
	    /// an int32 frame count and that many blocks of BLOCK_SIZE floats. The first block for each
	    /// bone is its reference pose.
	    /// </summary>
	    private IEnumerator Parse(BinaryReader reader,Stopwatch frameTimer,int frameLoadDuration)
	    {
            Debug.Log("Parsing Facial Expressions from *.baf...");

	        string boneName = "";
	        int boneCount = 0;

	        boneCount = reader.ReadInt32();
	        for (int i = 0; i < boneCount; i++)
	        {
	            if (frameTimer.ElapsedMilliseconds > frameLoadDuration)
	            {
	                yield return new WaitForEndOfFrame();
	                frameTimer.Reset();
	                frameTimer.Start();
	            }

	            int boneNameLength = reader.ReadInt32();
	            boneName = new string(reader.ReadChars(boneNameLength));
	            int frameCount = reader.ReadInt32();

	            if (_boneBlackList.Contains(boneName))
	            {
	                // Blacklisted bones are skipped by seeking past their float blocks, which
	                // keeps the reader aligned with the next bone record.
	                reader.BaseStream.Position += BLOCK_SIZE * frameCount * (sizeof(float));
	                continue;
	            }

	            for (int j = 0; j < frameCount; j++)
	            {
	                // j - 1 maps the first block to the reference (-1) and block j to expression j
	                // - 1.
	                Frame frame = GetFrame(j - 1, boneName);
	                Matrix4x4 matrix = Matrix4x4.identity;
	                Vector3 scale = Vector3.one;

	                int k = 0;
	                float[] block = new float[BLOCK_SIZE];
	                for (int l = 0; l < block.Length; l++)
	                {
	                    block[l] = reader.ReadSingle();
	                }

	                // The nine rotation entries are copied with signs flipped on selected entries,
	                // the three translation entries are divided by 100, and the last three floats
	                // are the scale.
	                matrix.m00 = block[k++]; matrix.m10 = -block[k++]; matrix.m20 = -block[k++];
	                matrix.m01 = -block[k++]; matrix.m11 = block[k++]; matrix.m21 = block[k++];
	                matrix.m02 = -block[k++]; matrix.m12 = block[k++]; matrix.m22 = block[k++];
	                matrix.m03 = -block[k++] / 100f; matrix.m13 = block[k++] / 100f; matrix.m23 = block[k++] / 100f;
	                scale.x = block[k++]; scale.y = block[k++]; scale.z = block[k++];

	                frame.Position = matrix.GetColumn(3);
	                // The rotation is rebuilt from the matrix's third column as forward and its
	                // second column as up; the first column is not used.
	                frame.Rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));
	                frame.Scale = scale;
	                frame.Target = FindBoneRecursive(this.transform, boneName);
	            }
	        }
	    }

		/// <summary>
		/// Reads the same per-bone data from an XML tree: each Node element is a bone and each
		/// matrix sample is a frame, starting at the reference index -1, with scale taken from the
		/// ScaleXYZ sample that has the same t value.
		/// </summary>
		private void Parse(XmlNode root)
		{
			Debug.Log("Parsing Facial Expressions..." + root.Name);
			
			foreach (XmlNode node in root.SelectNodes("Node"))
			{
				string boneName = ((XmlAttribute)node.Attributes["name"]).Value;
				if (_boneBlackList.Contains(boneName))
					continue;
				
				Transform target = FindBoneRecursive(transform, boneName);
				int i = -1;																// <-- frame index (-1 is reference frame)
				foreach (XmlNode frameNode in node.SelectNodes("Controller[@classOf=\"Position/Rotation/Scale\"]/Samples/MVal"))
				{
					Frame frame = GetFrame(i++, boneName);
					
					Matrix4x4 matrix = Matrix4x4.identity;
					string v = ((XmlAttribute)frameNode.Attributes["v"]).Value;
					int j = 0;
					string[] block = v.Split(' ');
					matrix.m00 = float.Parse(block[j++], CultureInfo.InvariantCulture); matrix.m10 = -float.Parse(block[j++], CultureInfo.InvariantCulture); matrix.m20 = -float.Parse(block[j++], CultureInfo.InvariantCulture);
					matrix.m01 = -float.Parse(block[j++], CultureInfo.InvariantCulture); matrix.m11 =  float.Parse(block[j++], CultureInfo.InvariantCulture); matrix.m21 =  float.Parse(block[j++], CultureInfo.InvariantCulture);
					matrix.m02 = -float.Parse(block[j++], CultureInfo.InvariantCulture); matrix.m12 =  float.Parse(block[j++], CultureInfo.InvariantCulture); matrix.m22 =  float.Parse(block[j++], CultureInfo.InvariantCulture);
					matrix.m03 = -float.Parse(block[j++], CultureInfo.InvariantCulture) / 100;		// 10
					matrix.m13 =  float.Parse(block[j++], CultureInfo.InvariantCulture) / 100;		// 11
					matrix.m23 =  float.Parse(block[j++], CultureInfo.InvariantCulture) / 100;		// 12
					
					frame.Position = matrix.GetColumn(3);														// translate
					frame.Rotation = Quaternion.LookRotation(matrix.GetColumn(2), matrix.GetColumn(1));			// rotate formed from up and fwd 
					frame.Scale = GetBoneScale(((XmlAttribute)frameNode.Attributes["t"]).Value, node);			// scale
					frame.Target = target;
				}
			}
		}
		
		/// <summary>
		/// Returns the first ScaleXYZ sample whose t attribute equals t, or a zero vector when none
		/// matches.
		/// </summary>
		private Vector3 GetBoneScale(string t, XmlNode boneNode)
		{
			Vector3 scale = Vector3.zero;
			foreach (XmlElement scaleFrame in boneNode.SelectNodes("Controller[@classOf=\"ScaleXYZ\"]/Samples/SVal"))
			{
				if (((XmlAttribute)scaleFrame.Attributes["t"]).Value == t)
				{
					string scaleValues = ((XmlAttribute)scaleFrame.Attributes["v"]).Value;
					string[] values = scaleValues.Split(' ');
					scale.x = float.Parse(values[0], CultureInfo.InvariantCulture);
					scale.y = float.Parse(values[1], CultureInfo.InvariantCulture);
					scale.z = float.Parse(values[2], CultureInfo.InvariantCulture);
					break;
				}
			}
			return scale;
		}

		/// <summary>
		/// Depth-first search below the given transform that checks each child before its
		/// descendants; the starting transform itself is never matched, and null means not found.
		/// </summary>
		private Transform FindBoneRecursive(Transform transform, string boneName)
		{
			foreach (Transform child in transform)
			{
				if (child.name == boneName)
					return child;
				
				var result = FindBoneRecursive(child, boneName);
				if (result != null)
					return result;
			}
			return null;
		}

		private void LogFrame(Vector3 pos, Quaternion rot)
		{
		}

		/// <summary>
		/// One bone pose; a null Target marks a pose to skip when applying or resetting.
		/// </summary>
		public class Frame
		{
			public Transform Target;
			public Quaternion Rotation = new Quaternion();
			public Vector3 Position = new Vector3();
			public Vector3 Scale = new Vector3();
		}

		/// <summary>
		/// Maps bone names to poses; there is one map per expression plus one for the reference.
		/// </summary>
		public class BonePoses : Dictionary<string, Frame> { }

		/// <summary>
		/// Running peak and average of loud audio levels kept by Normalize; they are public and
		/// also hold its state between frames.
		/// </summary>
		public float DEBUG_SpeachMaxRms = 0.0f;
		public float DEBUG_SpeachAvgRms = 0.0f;

		/// <summary>
		/// Blink timer advanced by BlinkSpeed per second; negative values are the random wait
		/// before the next blink.
		/// </summary>
		private float _eyeBlink;

		private float _talkLevel;
		private float _sampleSum;
		/// <summary>
		/// Sample count of the running average, kept as a float; Normalize resets it to 1.
		/// </summary>
		private float _sampleCount;


		public XmlDocument _doc;
	}
}
