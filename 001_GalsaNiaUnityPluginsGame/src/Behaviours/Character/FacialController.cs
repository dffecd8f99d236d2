/*
 * Animates a face by applying weighted expressions from a set loaded in Awake. Four mouth-shape
 * weights follow phase-shifted waves scaled by a normalized speech level, one weight is a random
 * blink, and one randomly chosen look variation sits in the weight table at a time. Update
 * advances the blink and look timers. LateUpdate sets the mouth weights and then applies each
 * entry of _weights to the expression with the same index. Both rely on objects that Awake creates
 * only when ExpressionSource is set.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Util;
using UnityEngine;
using System;
using System.Collections.Generic;
using Math = System.Math;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Character
{
    [AddComponentMenu("GalsaNia/Character/Face")]
    public class FacialController : MonoBehaviour, ISpeachBehaviour
    {
        // component constants
        const int Phoneme_M = 0;
        const int Phoneme_A = 1;
        const int Phoneme_E = 2;
        const int Phoneme_O = 3;
        const int Eyes_Shut = 4;
        /// <summary>
        /// Keys 0 to 4 are the phoneme and blink slots, used both in _weights and as indices into
        /// _expressions. Look variations take the keys from 5 up to 4 + LookVariationCount.
        /// </summary>
        const int Look_Variation_Start = 5;

        private ISpeachProvider _speaker;

        public float SpeakSpeed = 10f;
        public float SpeakStyle = 3f;
        public float SpeakStrength = 1.5f;

        public TextAsset ExpressionSource;

        public float BlinkFrequency = 0.15f;
        public float BlinkSpeed = 12f;
        public int LookVariationCount = 3;

        public int DEBUG_Expression = -1;

        private FacialExpressionSet _expressions = new FacialExpressionSet();

        private Dictionary<int, ContinuousFloat> _weights = new Dictionary<int, ContinuousFloat>();

        // components
        private RandomExpression _blinkExpression;
        private RandomExpression _lookExpression;

        private int _currentLookVariation = -1;

        private float _sampleSum;
        private float _sampleCount;
        private float _speechMaxRms;
        private float _speechAvgRms;

        private float _currentAudioLevel;
        private ContinuousFloat _speechLevel = new ContinuousFloat(0f, 2.6f, 0f, .1f);

        public virtual void SetSpeechProvider(ISpeachProvider provider)
        {
            _speaker = provider;
        }

        /// <summary>
        /// Divides a level by the larger of the loudest level seen and three times the running
        /// average. For 0.5 then 1.0: first 0.5/1.5 = 0.33, then the average of 0.75 gives 1.0/2.25
        /// = 0.44. A level at or below 0.01 counts as silence: the history collapses to one sample
        /// equal to the current average, and 0 is returned.
        /// </summary>
        public float Normalize(float currentTalkLevel)
        {
            if (currentTalkLevel > .01)
            {
                ++_sampleCount;
                _sampleSum += currentTalkLevel;

                _speechAvgRms = _sampleSum/_sampleCount;
                _speechMaxRms = Math.Max(currentTalkLevel, _speechMaxRms);

                return currentTalkLevel/Mathf.Max(_speechMaxRms, 3*_speechAvgRms);
            }

            _sampleCount = 1f;
            _sampleSum = _speechAvgRms;
            _speechMaxRms = _speechAvgRms;
            return 0f;
        }

        public void Awake() {
            if (ExpressionSource != null) {
                _expressions.Load(ExpressionSource.bytes, transform);

                _weights[Phoneme_M] = new ContinuousFloat(0, 8, 0, 1);
                _weights[Phoneme_A] = new ContinuousFloat(0, 7, 0, 1);
                _weights[Phoneme_E] = new ContinuousFloat(0, 6, 0, 1);
                _weights[Phoneme_O] = new ContinuousFloat(0, 5, 0, 1);

                _blinkExpression = new RandomExpression();
                _blinkExpression.Frequency = BlinkFrequency;
                _blinkExpression.ChangePerSecond = BlinkSpeed;
                _weights[Eyes_Shut] = _blinkExpression;

                _lookExpression = new RandomExpression();
                _lookExpression.Frequency = .2f;
                RandomizeLookExpression();
            }
        }

        public void Update()
        {
            if (Mathf.Approximately(Time.timeScale, 0))
                return;

            var FT = Time.deltaTime;

            _blinkExpression.Update(FT);

            // Look Variations
            if (LookVariationCount > 0)
            {
                // The look expression finishing a cycle shows as its value dropping from positive
                // to exactly 0, which triggers a new variation.
                float FW = _lookExpression.Value;
                _lookExpression.Update(FT);
                if (FW > 0 && _lookExpression.Value == 0)
                {
                    RandomizeLookExpression();
                }
            }
        }

        private void RandomizeLookExpression()
        {
            if (LookVariationCount <= 0)
                return;

            // reset current
            for (int i = 0; i < LookVariationCount; ++i)
            {
                _weights.Remove(Look_Variation_Start + i);
            }

            // randomize next
            _currentLookVariation += UnityEngine.Random.Range(1, 3);
            // Starting from -1 and stepping by 1 or 2 (the integer Range excludes 3) picks index 0
            // or 1 first. With three or more variations the new one always differs from the old;
            // with two, a step of 2 repeats it. Removing all look keys first leaves only the new
            // choice to be applied.
            _currentLookVariation %= LookVariationCount;

            _lookExpression.ChangePerSecond = UnityEngine.Random.Range(1.5f, 2.5f);
            _lookExpression.Duration = UnityEngine.Random.Range(.8f, 1.6f);
            _weights[Look_Variation_Start + _currentLookVariation] = _lookExpression;
        }

        public void LateUpdate()
        {
            if (Mathf.Approximately(Time.timeScale, 0))
                return;

            if (DEBUG_Expression >= 0) {
                _expressions[DEBUG_Expression].Apply(1);
                return;
            }

            if (_speaker != null)
            {
                float deltaTime = Time.deltaTime;

                // determine current volume
                if (_speaker.IsTalking)
                {
                    // While talking, the level is a sine of time since level load, rescaled to
                    // 0..1. The provider only decides whether the mouth moves.
                    _currentAudioLevel = 0.5f*Mathf.Sin(Time.timeSinceLevelLoad) + 0.5f;
                }
                else
                {
                    _currentAudioLevel = 0f;
                }

                // calculate normalized audio level
                float currentTargetAudioLevel = Normalize(_currentAudioLevel);

                // calculate weights
                _weights[Phoneme_M].Change(SampleWave(currentTargetAudioLevel, 0f), deltaTime);
                // Quarter-period phase shifts make the four mouth shapes peak one after another
                // within each wave cycle.
                _weights[Phoneme_A].Change(SampleWave(currentTargetAudioLevel, Mathf.PI/2), deltaTime);
                _weights[Phoneme_E].Change(SampleWave(currentTargetAudioLevel, Mathf.PI), deltaTime);
                _weights[Phoneme_O].Change(SampleWave(currentTargetAudioLevel, 3*Mathf.PI/2), deltaTime);
            }


            // apply expressions
            foreach (var weight in _weights)
            {
                // Every entry is applied, including blink and the current look variation, whose
                // weights are their RandomExpression values.
                _expressions[weight.Key].Apply(weight.Value.Value);
            }
        }

        /// <summary>
        /// Clamps the negative half of the wave to 0 and raises the rest to SpeakStyle, which
        /// narrows each peak. Example: level 0.5, SpeakStrength 1.5, sine 0.8 and SpeakStyle 3 give
        /// 0.5 × 1.5 × 0.512 = 0.384.
        /// </summary>
        private float SampleWave(float normalizedTalkLevel, float phaseShift)
        {
            float t = Time.time;
            return normalizedTalkLevel*
                   SpeakStrength*
                   Mathf.Pow(Mathf.Clamp01(Mathf.Sin(t*SpeakSpeed + phaseShift)), SpeakStyle);
        }
    }
}
