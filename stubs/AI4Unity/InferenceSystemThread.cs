// Stands in for AI4Unity's InferenceSystemThread: feeds inputs to a fuzzy inference system and collects the
// numeric value of each requested output, with a default for outputs that no rule decides.
using System.Collections.Generic;
using AForge.Fuzzy;

namespace AI4Unity.Fuzzy
{
	public class InferenceSystemThread
	{
		private readonly InferenceSystem _inferenceSystem;
		private readonly float _defaultValue;

		public InferenceSystemThread(InferenceSystem inferenceSystem, float defaultValue)
		{
			_inferenceSystem = inferenceSystem;
			_defaultValue = defaultValue;
		}

		public InferenceSystem InferenceEngine
		{
			get { return _inferenceSystem; }
		}

		public float DefaultValue
		{
			get { return _defaultValue; }
		}

		/// <summary>
		/// An input that no rule base variable takes is ignored.
		/// </summary>
		public void SetInput(string variableName, float value)
		{
			if (_inferenceSystem.HasVariable(variableName))
			{
				_inferenceSystem.SetInput(variableName, value);
			}
		}

		public LinguisticVariable GetInputVariable(string variableName)
		{
			return _inferenceSystem.GetInputVariable(variableName);
		}

		/// <summary>
		/// Evaluates the outputs on the calling thread. Results holds exactly the requested outputs afterwards;
		/// an output with no variable or no fired rule gets DefaultValue.
		/// </summary>
		public void SyncCalculateOutputs(IEnumerable<string> outputs, ref Dictionary<string, float> results)
		{
			if (results == null)
			{
				results = new Dictionary<string, float>();
			}
			results.Clear();
			foreach (string output in outputs)
			{
				results[output] = Calculate(output);
			}
		}

		private float Calculate(string output)
		{
			if (!_inferenceSystem.HasVariable(output))
			{
				return _defaultValue;
			}
			FuzzyOutput fuzzyOutput = _inferenceSystem.ExecuteInference(output);
			if (fuzzyOutput.OutputList.Count == 0)
			{
				return _defaultValue;
			}
			return _inferenceSystem.Defuzzify(fuzzyOutput);
		}
	}
}
