// Stands in for AForge.Fuzzy's Rule: "IF <premise> THEN variable IS label", the premise built of
// "variable IS [NOT] label" clauses joined by AND (minimum), OR (maximum), NOT (1 - x) and parentheses.
using System;
using System.Collections.Generic;
using System.Text;

namespace AForge.Fuzzy
{
	public class Rule
	{
		// The premise, parsed once into a tree that is evaluated against the variables' current inputs.
		private abstract class Node
		{
			public abstract float Evaluate();
		}

		private class ClauseNode : Node
		{
			public Clause Clause;

			public override float Evaluate()
			{
				return Clause.Evaluate();
			}
		}

		private class NotNode : Node
		{
			public Node Operand;

			public override float Evaluate()
			{
				return 1f - Operand.Evaluate();
			}
		}

		private class AndNode : Node
		{
			public Node Left;
			public Node Right;

			public override float Evaluate()
			{
				// AND is always the minimum here and OR always the maximum; AForge's Rule also has
				// constructors taking an INorm and an ICoNorm, and minimum and maximum are only
				// its defaults.
				return Math.Min(Left.Evaluate(), Right.Evaluate());
			}
		}

		private class OrNode : Node
		{
			public Node Left;
			public Node Right;

			public override float Evaluate()
			{
				return Math.Max(Left.Evaluate(), Right.Evaluate());
			}
		}

		private readonly Database _database;
		private readonly Node _premise;
		private List<string> _tokens;
		private int _position;

		public Rule(Database fuzzyDatabase, string name, string rule)
		{
			_database = fuzzyDatabase;
			Name = name;
			RuleString = rule;
			_tokens = Tokenize(rule);
			_position = 0;
			Expect("IF");
			_premise = ParseOr();
			Expect("THEN");
			Output = ParseClause();
			if (_position < _tokens.Count)
			{
				throw Error("unexpected '" + _tokens[_position] + "' after the conclusion");
			}
			_tokens = null;
		}

		public string Name { get; private set; }

		public string RuleString { get; private set; }

		public Clause Output { get; private set; }

		public float EvaluateFiringStrength()
		{
			return _premise.Evaluate();
		}

		private static List<string> Tokenize(string rule)
		{
			List<string> tokens = new List<string>();
			StringBuilder current = new StringBuilder();
			foreach (char c in rule)
			{
				if (char.IsWhiteSpace(c) || c == '(' || c == ')')
				{
					if (current.Length > 0)
					{
						tokens.Add(current.ToString());
						current.Length = 0;
					}
					if (c == '(' || c == ')')
					{
						tokens.Add(c.ToString());
					}
				}
				else
				{
					current.Append(c);
				}
			}
			if (current.Length > 0)
			{
				tokens.Add(current.ToString());
			}
			return tokens;
		}

		private string Peek()
		{
			return _position < _tokens.Count ? _tokens[_position] : null;
		}

		private string Next()
		{
			if (_position >= _tokens.Count)
			{
				throw Error("the rule ends too early");
			}
			return _tokens[_position++];
		}

		private void Expect(string keyword)
		{
			string token = Next();
			if (token != keyword)
			{
				throw Error("expected '" + keyword + "' but found '" + token + "'");
			}
		}

		private Exception Error(string message)
		{
			return new ArgumentException("Rule '" + Name + "' (" + RuleString + "): " + message + ".");
		}

		// OR binds loosest, then AND, then NOT.
		private Node ParseOr()
		{
			Node left = ParseAnd();
			while (Peek() == "OR")
			{
				_position++;
				left = new OrNode { Left = left, Right = ParseAnd() };
			}
			return left;
		}

		private Node ParseAnd()
		{
			Node left = ParseFactor();
			while (Peek() == "AND")
			{
				_position++;
				left = new AndNode { Left = left, Right = ParseFactor() };
			}
			return left;
		}

		private Node ParseFactor()
		{
			string token = Peek();
			if (token == "NOT")
			{
				_position++;
				return new NotNode { Operand = ParseFactor() };
			}
			if (token == "(")
			{
				_position++;
				Node inner = ParseOr();
				Expect(")");
				return inner;
			}
			string variableName = Next();
			Expect("IS");
			bool negated = false;
			if (Peek() == "NOT")
			{
				_position++;
				negated = true;
			}
			Node clause = new ClauseNode { Clause = MakeClause(variableName, Next()) };
			return negated ? new NotNode { Operand = clause } : clause;
		}

		private Clause ParseClause()
		{
			string variableName = Next();
			Expect("IS");
			return MakeClause(variableName, Next());
		}

		private Clause MakeClause(string variableName, string labelName)
		{
			if (!_database.HasVariable(variableName))
			{
				throw Error("there is no variable '" + variableName + "'");
			}
			LinguisticVariable variable = _database.GetVariable(variableName);
			return new Clause(variable, variable.GetLabel(labelName));
		}
	}
}
