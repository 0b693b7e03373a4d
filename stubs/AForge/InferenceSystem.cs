// Stands in for AForge.Fuzzy's InferenceSystem (with the input-variable lookup of AI4Unity's copy): a rule base
// evaluated with min/max inference over a database of linguistic variables, then defuzzified.
using System;
using System.Collections.Generic;

namespace AForge.Fuzzy
{
	public class InferenceSystem
	{
		private readonly Database _database;
		private readonly IDefuzzifier _defuzzifier;
		private readonly Dictionary<string, Rule> _rules = new Dictionary<string, Rule>();
		// Rules grouped by the variable they conclude, so one output is inferred from its own rules only.
		private readonly Dictionary<string, List<Rule>> _rulesByOutput = new Dictionary<string, List<Rule>>();

		public InferenceSystem(Database database, IDefuzzifier defuzzifier)
		{
			_database = database;
			_defuzzifier = defuzzifier;
		}

		public Rule NewRule(string name, string rule)
		{
			if (_rules.ContainsKey(name))
			{
				throw new ArgumentException("The inference system already has a rule '" + name + "'.");
			}
			Rule newRule = new Rule(_database, name, rule);
			_rules.Add(name, newRule);
			List<Rule> outputRules;
			if (!_rulesByOutput.TryGetValue(newRule.Output.Variable.Name, out outputRules))
			{
				outputRules = new List<Rule>();
				_rulesByOutput.Add(newRule.Output.Variable.Name, outputRules);
			}
			outputRules.Add(newRule);
			return newRule;
		}

		public bool HasVariable(string variableName)
		{
			return _database.HasVariable(variableName);
		}

		public LinguisticVariable GetInputVariable(string variableName)
		{
			return _database.GetVariable(variableName);
		}

		public void SetInput(string variableName, float value)
		{
			_database.GetVariable(variableName).NumericInput = value;
		}

		/// <summary>
		/// Fires every rule that concludes the variable; each label keeps its strongest firing.
		/// </summary>
		public FuzzyOutput ExecuteInference(string variableName)
		{
			FuzzyOutput output = new FuzzyOutput(_database.GetVariable(variableName));
			List<Rule> outputRules;
			if (_rulesByOutput.TryGetValue(variableName, out outputRules))
			{
				for (int i = 0; i < outputRules.Count; i++)
				{
					float strength = outputRules[i].EvaluateFiringStrength();
					if (strength > 0f)
					{
						output.AddOutput(outputRules[i].Output.Label.Name, strength);
					}
				}
			}
			return output;
		}

		public float Defuzzify(FuzzyOutput fuzzyOutput)
		{
			return _defuzzifier.Defuzzify(fuzzyOutput);
		}
	}
}
