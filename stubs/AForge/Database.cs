// Stands in for AForge.Fuzzy's Database: the linguistic variables an inference system knows by name.
using System;
using System.Collections.Generic;

namespace AForge.Fuzzy
{
	public class Database
	{
		private readonly Dictionary<string, LinguisticVariable> _variables = new Dictionary<string, LinguisticVariable>();

		public void AddVariable(LinguisticVariable variable)
		{
			if (_variables.ContainsKey(variable.Name))
			{
				throw new ArgumentException("The database already has a variable '" + variable.Name + "'.");
			}
			_variables.Add(variable.Name, variable);
		}

		public bool HasVariable(string variableName)
		{
			return _variables.ContainsKey(variableName);
		}

		public LinguisticVariable GetVariable(string variableName)
		{
			LinguisticVariable variable;
			if (!_variables.TryGetValue(variableName, out variable))
			{
				throw new KeyNotFoundException("The database has no variable '" + variableName + "'.");
			}
			return variable;
		}
	}
}
