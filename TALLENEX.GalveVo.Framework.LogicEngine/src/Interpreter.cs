/*
 * Interprets a small rule script by translating it, token by token, into a C# expression string
 * and handing that string to CodeEvaluator.Run. Execute preprocesses placeholders, creates a
 * Scanner over the result and calls BuildExpression, whose loop dispatches on each token.
 * Operators become their C# translations. Rule calls, parameters, attributes and IS IN tests are
 * evaluated at once through the ExecutionEngine and spliced in as values. SET, DECLARE and IF are
 * carried out immediately, changing local memory or choosing which branch is read. The scanner and
 * the result type are instance fields shared by every helper, and Execute overwrites them, so one
 * instance interprets one script at a time.
 */
using System;
using System.Collections.Generic;

using TALLENEX.GalveVo.Framework.ContractModel.LogicEngine.DataTypes;

namespace TALLENEX.GalveVo.Framework.LogicEngine
{
	public class Interpreter
	{
		#region Private Member Variables
		/// <summary>
		/// Supplies local memory, attribute data, rule execution and the rule repository used while
		/// translating.
		/// </summary>
		private ExecutionEngine engine;
		private Scanner scanner;
		/// <summary>
		/// The result type of the whole script; IF branches are built with it, so branch values
		/// take the script's type rather than a type of their own.
		/// </summary>
		private ResultType returnType;
		#endregion

		#region Constructor
		public Interpreter(ExecutionEngine engine)
		{
			this.engine = engine;
		}

		#endregion

		#region Private Members
		public object Execute(string script, ResultType resultType)
		{
			// Runs a script that has no placeholders.
			return Execute(script, resultType, null);
		}
		/// <summary>
		/// Method accepts a static script or an expression loaded with placeholder references,
		/// 1-n, which will be replaced with corresponding objects
		/// in the replacementStrings array.
		/// </summary>
		/// <param name="script"></param>
		/// <param name="resultType"></param>
		/// <param name="replacementStrings"></param>
		/// <returns></returns>
		public object Execute(string script, ResultType resultType, IList<object> replacementStrings)
		{
			returnType = resultType;

			// A script of only whitespace yields null before any scanning; a null script throws
			// from Trim.
			if (string.IsNullOrEmpty(script.Trim()))
			{
				// nothing entered to calculate = null response
				return null;
			}

			var preprocessor = new InterpreterPreprocessor(script, replacementStrings);

			// The preprocessor replaces the placeholders with the values from replacementStrings, putting the
			// completed expression into its property named "PreProcessedExpr"
			scanner = new Scanner(preprocessor.PreProcessedExpr);

			// SET, DECLARE and IF run while the expression is built, so their changes to local
			// memory happen before the final evaluation.
			string expression = BuildExpression();

			return EvaluateExpression(expression, resultType);
		}

		protected object EvaluateExpression(string expression, ResultType resultType)
		{
			// An expression that translated to nothing returns null without calling the evaluator.
			if (expression == string.Empty)
			{
				return null;
			}

			if (resultType == ResultType.Date)
			{
				// Dates bypass the evaluator and are parsed by Convert.ToDateTime with the current
				// culture.
				return Convert.ToDateTime(expression);
			}

			string newExpr;
			// A quoted expression is treated as one string literal. For example, the inner text
			// a"b holds a bare quote, so it is escaped to a\"b and requoted, while a\\b is already
			// a valid escape and is kept unchanged.
			if (RepresentsString(expression))
			{
				string inner = expression.Substring(1, expression.Length - 2);
				newExpr = IsEscapedLiteral(inner) ? expression : string.Format("\"{0}\"", Escape(inner));
			}
			else
			{
				newExpr = expression;
			}

			return CodeEvaluator.Run(newExpr, resultType);
		}

		private bool RepresentsString(string raw)
		{
			// Looks only at the first and last characters; EvaluateExpression has already ruled
			// out the empty string.
			return raw.Substring(0, 1) == "\"" && raw.Substring(raw.Length - 1, 1) == "\"";
		}

		private static bool IsEscapedLiteral(string inner)
		{
			// Any unescaped quote, or a backslash not followed by a backslash or a quote, makes
			// the text invalid; for example, a backslash followed by n fails.
			for (int i = 0; i < inner.Length; i++)
			{
				char c = inner[i];
				if (c == '"')
				{
					return false;
				}
				if (c == '\\')
				{
					if (i + 1 >= inner.Length || (inner[i + 1] != '\\' && inner[i + 1] != '"'))
					{
						return false;
					}
					// Skips the escaped character so that a doubled backslash is not read as the
					// start of another escape.
					i++;
				}
			}
			return true;
		}

		protected object EvaluateIntermediateExpression(string expression, ResultType resultType)
		{
			if (expression == string.Empty)
			{
				return null;
			}

			// Date results are quoted so the evaluator receives them as a string literal.
			if (resultType == ResultType.Date)
			{
				expression = "\"" + expression + "\"";
			}
			object return_value = CodeEvaluator.Run(expression, resultType);
			if (resultType == ResultType.String)
			{
				// String results are escaped and requoted so they can be spliced back into an
				// enclosing expression as a literal.
				return string.Format("\"{0}\"", Escape(Convert.ToString(return_value)));
			}
			return return_value;
		}

		protected string BuildExpression()
		{
			// Reads tokens until NONE and appends each token's translation to one text. A handler
			// that needs more tokens reads them itself and leaves the scanner on its last token,
			// which the loop then steps past.
			ExpressionText expr = new ExpressionText();
			EToken curToken = scanner.GetNextToken();
			while (curToken != EToken.NONE)
			{
				switch (curToken)
				{
					case EToken.UNDERSCORE:
						DealWithUnderscoreRule(expr);
						break;
					case EToken.RULE:
						DealWithRuleDotRule(expr);
						break;
					case EToken.AT:
						DealWithParameter(expr);
						break;
					case EToken.SET:
						DealWithSet(expr);
						break;
					case EToken.DECLARE:
						DealWithDeclare(expr);
						break;
					case EToken.IS:
						DealWithIs(expr);
						break;
					case EToken.IF:
						DealWithIf(expr);
						break;
					case EToken.GREATERTHAN:
					case EToken.LESSTHAN:
						DealWithComparators(expr);
						break;
					case EToken.EQUAL:
					case EToken.AND:
					case EToken.OR:
					case EToken.OPENPAREN:
					case EToken.CLOSEPAREN:
					case EToken.COMMA:
					case EToken.DOT:
					case EToken.PLUS:
					case EToken.MINUS:
					case EToken.TIMES:
					case EToken.DIVIDE:
					case EToken.OPENBRACE:
					case EToken.CLOSEBRACE:
					case EToken.SEMICOLON:
					case EToken.DOUBLEQUOTE:
						// Fixed symbols are emitted as their C# translation from the Token table.
						expr.AddToExpression(Token.Get(curToken).CSharpTranslation);
						break;
					case EToken.TEXT:
					case EToken.NUMBER:
						expr.AddToExpression(scanner.TokenText);
						break;
					case EToken.QUOTEDTEXT:
						expr.AddToExpression(DealWithQuotedText());
						break;
					case EToken.ATTRIBUTE:
						expr.AddToExpression(DealWithAttribute());
						break;
					default:
						// Any token not listed, such as THEN, ELSE, ENDIF, IN or LIST at the top
						// level, is rejected here.
						throw new InterpretationException(string.Format("'{0}' was not expected where it was found.", scanner.TokenText));
				}
				curToken = scanner.GetNextToken();
			}
			return expr.ExprText;
		}

		protected object DealWithQuotedText()
		{
			// Wraps the scanner text in quotes; the text is not escaped at this point.
			return string.Format("\"{0}\"", scanner.TokenText);
		}

		protected object DealWithAttribute()
		{
			// The attribute value is fetched from the engine, turned into text, escaped and
			// quoted, so a quote inside the value cannot end the literal early.
			return string.Format("\"{0}\"", Escape(Convert.ToString(engine.GetEmptyWhenNullDataForAttribute(scanner.TokenText))));
		}

		protected void DealWithParameter(ExpressionText expr)
		{
			//@PARAM_NAME or
			//@PARAM_NAME(INDEX)

			EToken nextToken = scanner.GetNextToken();

			if (nextToken != EToken.TEXT)
			{
				throw new InterpretationException(string.Format("Exected a parameter name but got {0}", scanner.TokenText));
			}
			string parameterName = scanner.TokenText;

			// Fails before any index is read if the parameter is not in local memory.
			MemoryParameter param = GetParameterValue(parameterName);

			// With an index, the value must be a Dictionary<string, string>; the index is
			// evaluated as a string, and the matching entry is emitted as a string.
			if (scanner.LookAhead == EToken.OPENPAREN)
			{
				scanner.GetNextToken(); //Take our the open paren;
				EToken theToken = scanner.GetNextToken();
				// BuildNestedExpression stops on the closing parenthesis, which the calling loop
				// then steps past.
				string index = (string)BuildNestedExpression(ref theToken, ResultType.String);

				var paramDictionary = (Dictionary<string, string>)param.Value;
				var toAdd = paramDictionary[index];
				expr.AddToExpression(toAdd, ResultType.String);
			}
			else
			{
				expr.AddToExpression(param.Value, param.DataType);
			}
		}

		/// <summary>
		/// Makes text fit inside a C# double-quoted literal: the text a"b becomes a\"b, and a\b
		/// becomes a\\b.
		/// </summary>
		public static string Escape(string raw)
		{
			//Need to do the backslash shield first it screws up other replacements.
			string newRaw = raw;
			newRaw = newRaw.Replace("\\", "\\\\");
			newRaw = newRaw.Replace("\"", "\\\"");

			return newRaw;
		}

		protected MemoryParameter GetParameterValue(string paramterName)
		{
			// Only local memory is searched.
			if (engine.LocalMemory.Contains(paramterName))
			{
				return engine.LocalMemory.GetElement(paramterName);
			}
			throw new InterpretationException(string.Format("Parameter {0} was used but was never set.", paramterName));
		}

		protected void DealWithUnderscoreRule(ExpressionText expr)
		{
			// This looks like a normal rule: _ATTRIBUTE_NAME
			DealWithRuleExecution(expr);
		}

		protected void DealWithRuleDotRule(ExpressionText expr)
		{
			// The rule.Rule is a rule that references a rule that is from another process.

			EToken nextToken = scanner.GetNextToken();
			// RULE must be followed by a dot; DealWithRuleExecution then reads the rule name after
			// it.
			if (nextToken != EToken.DOT)
			{
				throw new InterpretationException(string.Format("Exected a '.' but got {0}", scanner.TokenText));
			}

			DealWithRuleExecution(expr);
		}

		protected void DealWithRuleExecution(ExpressionText expr)
		{
			// The next token must be TEXT.	
			scanner.GetNextToken();
			string ruleName = scanner.TokenText;
			// Stays null when the rule is called without parentheses and is passed to the engine
			// that way.
			List<object> parameters = null;

			if (scanner.LookAhead == EToken.OPENPAREN)
			{
				// Collect the parameters of the rule
				scanner.GetNextToken();
				parameters = new List<object>();
				EToken curToken = scanner.GetNextToken();
				while (curToken != EToken.CLOSEPAREN)
				{
					// Each argument is evaluated on its own as Text, and curToken comes back
					// holding the comma or parenthesis that ended it.
					parameters.Add(BuildNestedExpression(ref curToken, ResultType.Text));
					if (curToken == EToken.COMMA)
					{
						curToken = scanner.GetNextToken();

					}
					else if (curToken != EToken.CLOSEPAREN)
					{
						throw new InterpretationException(string.Format("Exected a ',' or ')' but got {0}", scanner.TokenText));
					}
				}
			}

			// The rule runs now, and its result is spliced in as a value of the rule's declared
			// result type.
			expr.AddToExpression(engine.Execute(ruleName, parameters), engine.RuleRepository.Get(ruleName).ResultType);
		}

		protected void DealWithComparators(ExpressionText expr)
		{
			// Peeks without consuming, so the second character of a two-character operator is
			// consumed only when it matches.
			EToken nextToken = scanner.LookAhead;

			// LastToken is the < or > that led here; for example, < then > gives !=, < then =
			// gives <=, and > alone gives >.
			if (scanner.LastToken == EToken.GREATERTHAN)
			{
				if (nextToken == EToken.EQUAL)
				{
					expr.AddToExpression(">=");
					scanner.GetNextToken();
					return;
				}
				else
				{
					expr.AddToExpression(">");
					return;
				}
			}
			if (scanner.LastToken == EToken.LESSTHAN)
			{
				if (nextToken == EToken.EQUAL)
				{
					scanner.GetNextToken();
					expr.AddToExpression("<=");
					return;
				}
				else if (nextToken == EToken.GREATERTHAN)
				{
					scanner.GetNextToken();
					expr.AddToExpression("!=");
					return;
				}
				else
				{
					expr.AddToExpression("<");
					return;
				}
			}
		}

		protected List<object> DealWithList()
		{
			//LIST (1, 2, 3)
			List<object> returnList = new List<object>();

			// Called right after LIST was read. Each element is evaluated as Text up to its comma
			// or closing parenthesis, so LIST (1, 2, 3) yields three elements.
			EToken curToken = scanner.GetNextToken();

			if (curToken != EToken.OPENPAREN)
			{
				throw new InterpretationException(string.Format("Exected a '(' after the LIST keywork but got {0}", scanner.TokenText));
			}
			curToken = scanner.GetNextToken();
			while (curToken != EToken.CLOSEPAREN)
			{
				returnList.Add(BuildNestedExpression(ref curToken, ResultType.Text));
				if (curToken == EToken.COMMA)
				{
					curToken = scanner.GetNextToken();
				}
				else if (curToken != EToken.CLOSEPAREN)
				{
					throw new InterpretationException(string.Format("Exected a ',' or ')' but got {0}", scanner.TokenText));
				}
			}
			// The scanner is left on the closing parenthesis.
			return returnList;
		}

		protected void DealWithSet(ExpressionText expr)
		{
			//SET @LOCAL_VARIABLE = 

			EToken nextToken = scanner.GetNextToken();

			if (nextToken != EToken.AT)
			{
				throw new InterpretationException(string.Format("Exected a '@' but got {0}", scanner.TokenText));
			}

			nextToken = scanner.GetNextToken();
			if (nextToken != EToken.TEXT)
			{
				throw new InterpretationException(string.Format("Exected a variable name but got {0}", scanner.TokenText));
			}
			string variableName = scanner.TokenText;
			// The variable must already be in local memory, from DECLARE or an earlier set, and
			// its stored type decides how the right side is evaluated.
			MemoryModule module = GetMemoryModule(variableName);
			var param = module.GetElement(variableName);

			nextToken = scanner.GetNextToken();
			if (nextToken != EToken.EQUAL)
			{
				throw new InterpretationException(string.Format("Exected a '=' but got {0}", scanner.TokenText));
			}

			object response = "";
			// A LIST right side yields a List<object>; any other right side is read up to the
			// semicolon and evaluated with the variable's type.
			if (scanner.LookAhead == EToken.LIST)
			{
				var token = scanner.GetNextToken();
				response = BuildNestedExpression(ref token, param.DataType);
			}
			else
			{
				response = EvaluateRightHandSide(param.DataType);
			}

			// SET only writes to memory and adds nothing to the enclosing expression.
			SetVariable(module, param, response);

		}

		protected object EvaluateRightHandSide(ResultType datatype)
		{
			string expr = BuildRightHandSideExpression();
			return EvaluateExpression(expr, datatype);
		}

		protected void DealWithIf(ExpressionText expr)
		{
			object returnValue = null;

			// Starts as IF and is overwritten with the token that ended each block read.
			EToken blockEndToken = scanner.LastToken;

			object testVal = BuildIfExpression(ref blockEndToken, ResultType.Logical);

			if (blockEndToken != EToken.THEN)
			{
				throw new InterpretationException(string.Format("Exected a 'THEN' but got {0}", scanner.TokenText));
			}

			// The condition is evaluated as Logical before any branch is read, and only the chosen
			// branch is evaluated, so rules and SETs in the other branch never run.
			bool conditionResult = Convert.ToBoolean(testVal);
			if (conditionResult)
			{
				// The true branch ends at ELSE or ENDIF; SkipToEndIf then steps over an ELSE
				// branch if there is one.
				returnValue = BuildIfExpression(ref blockEndToken, returnType);
				SkipToEndIf();
			}
			else
			{
				// SkipToElse stops on the matching ELSE or ENDIF; with no ELSE, the IF yields
				// null.
				SkipToElse();
				if (scanner.LastToken == EToken.ELSE)
				{
					returnValue = BuildIfExpression(ref blockEndToken, returnType);
				}
			}
			// The branch value is spliced in as Text.
			expr.AddToExpression(returnValue, ResultType.Text);
		}

		protected void SkipToElse()
		{
			if (scanner.LastToken == EToken.ENDIF)
			{
				return;
			}
			//skip ahead to ELSE, ignoring nested ELSEs
			int skipCounter = 0;
			// The counter tracks nesting. For example, in IF a THEN IF b THEN x ELSE y ENDIF ELSE
			// z ENDIF with a false, the inner IF raises it to 1, the inner ENDIF lowers it to 0,
			// and the outer ELSE stops the loop.
			EToken curToken = scanner.GetNextToken();
			while (!(skipCounter == 0 && (curToken == EToken.ELSE || curToken == EToken.ENDIF)))
			{
				switch (curToken)
				{
					case EToken.IF:
						skipCounter += 1;
						break;
					case EToken.ENDIF:
						skipCounter -= 1;
						break;
					case EToken.NONE:
						throw new InterpretationException("The IF expression ended unexpectedly");
				}
				curToken = scanner.GetNextToken();
			}
		}

		protected void SkipToEndIf()
		{
			// After the true branch the scanner sits on ELSE or ENDIF; ENDIF needs nothing more.
			if (scanner.LastToken == EToken.ENDIF)
			{
				return;
			}
			if (scanner.LastToken == EToken.ELSE)
			{
				//Skip to the end. There is an else so we need to continue until we get to the end if.
				int skipCounter = 1;
				// The counter starts at 1 for the IF being closed, so the loop ends on that IF's
				// own ENDIF.
				while (skipCounter > 0)
				{
					EToken nextToken = scanner.GetNextToken();
					switch (nextToken)
					{
						case EToken.IF:
							skipCounter += 1;
							break;
						case EToken.ENDIF:
							skipCounter -= 1;
							break;
						case EToken.NONE:
							throw new InterpretationException("The IF expression ended unexpectedly");
					}
				}
			}
		}

		protected void DealWithDeclare(ExpressionText expr)
		{
			EToken nextToken = scanner.GetNextToken();
			if (nextToken != EToken.AT)
			{
				throw new InterpretationException(string.Format("Exected a '_' but got {0}", scanner.TokenText));
			}

			nextToken = scanner.GetNextToken();
			if (nextToken != EToken.TEXT)
			{
				throw new InterpretationException(string.Format("Exected a variable name but got {0}", scanner.TokenText));
			}
			string variableName = scanner.TokenText;

			nextToken = scanner.GetNextToken();
			if (nextToken != EToken.TEXT)
			{
				throw new InterpretationException(string.Format("Exected a type name but got {0}", scanner.TokenText));
			}
			string typeName = scanner.TokenText;
			ResultType varType = GetTypeFromText(typeName);
			var defaultVal = GetDefaultValueForType(varType);

			// DECLARE @NAME TYPE stores the variable with its type's default, so DECLARE @AGE
			// NUMBER stores 0; nothing is added to the expression.
			engine.LocalMemory.SetElement(variableName, varType, defaultVal);
		}

		protected ResultType GetTypeFromText(string typeText)
		{
			// Case-insensitive, so number, Number and NUMBER all map to Number.
			switch (typeText.ToUpper())
			{
				case "NUMBER":
					return ResultType.Number;
				case "STRING":
					return ResultType.String;
				case "LOGICAL":
					return ResultType.Logical;
				case "DATE":
					return ResultType.Date;
				default:
					throw new InterpretationException(string.Format("Exected a type name like NUMBER, STRING, LOGICAL, DATE but got {0}", scanner.TokenText));
			}
		}

		/// <summary>
		/// The defaults are 0, the empty string, false and DateTime.MinValue.
		/// </summary>
		protected object GetDefaultValueForType(ResultType varType)
		{
			switch (varType)
			{
				case ResultType.Number:
					return 0;
				case ResultType.String:
					return string.Empty;
				case ResultType.Logical:
					return false;
				case ResultType.Date:
					return DateTime.MinValue;
				default:
					throw new InterpretationException(string.Format("Exected a type name like NUMBER, STRING, LOGICAL, DATE but got {0}", scanner.TokenText));
			}
		}

		protected void DealWithIs(ExpressionText expr)
		{
			// <= IS IN (1, 2, 3) == true
			// <= 1 IS IN (1, 2, 3) == true
			// <= 2 IS IN (1, 2, 3) == true
			// <= 4 IS IN (1, 2, 3) == false
			object item = "";

			// The tested value is everything up to IN, evaluated as String, and List.Contains
			// decides membership through the values' Equals.
			EToken nextToken = scanner.GetNextToken();
			item = BuildNestedExpression(ref nextToken, ResultType.String);
			if (nextToken != EToken.IN)
			{
				throw new InterpretationException(string.Format("Exected IN but got {0}", scanner.TokenText));
			}

			nextToken = scanner.GetNextToken();
			if (nextToken != EToken.LIST)
			{
				throw new InterpretationException(string.Format("Exected LIST but got {0}", scanner.TokenText));
			}
			var listItems = DealWithList();

			if (listItems.Contains(item))
			{
				expr.AddToExpression(true, ResultType.Logical);
			}
			else
			{
				expr.AddToExpression(false, ResultType.Logical);
			}
		}

		protected MemoryModule GetMemoryModule(string variableName)
		{
			// Only local memory is consulted, so SET needs the variable to have been declared or
			// set earlier.
			if (engine.LocalMemory.Contains(variableName))
			{
				return engine.LocalMemory;
			}
			throw new InterpretationException(string.Format("Parameter {0} was used but was never set.", variableName));
		}

		protected void SetVariable(MemoryModule memoryModule, MemoryParameter memoryParameter, object rightHandSide)
		{
			memoryModule.SetElement(memoryParameter.Name, memoryParameter.DataType, rightHandSide);
		}

		/// <summary>
		/// lastToken must already hold the argument's first token. The loop stops without consuming
		/// the comma, ), semicolon, IN or end of script that ends the argument, and hands that
		/// token back through lastToken.
		/// </summary>
		protected object BuildNestedExpression(ref EToken lastToken, ResultType resultType)
		{
			// Deal with one parameter from a comma separated parameter list.  We should
			// be dealing with  'AGE ) , report' or 'AGE , name' or 'AGE )'
			ExpressionText expr = new ExpressionText();
			EToken curToken = lastToken;
			while (!(curToken == EToken.COMMA || curToken == EToken.CLOSEPAREN || curToken == EToken.SEMICOLON || curToken == EToken.NONE || curToken == EToken.IN))
			{
				switch (curToken)
				{
					case EToken.IS:
						DealWithIs(expr);
						break;
					case EToken.UNDERSCORE:
						DealWithUnderscoreRule(expr);
						break;
					case EToken.RULE:
						DealWithRuleDotRule(expr);
						break;
					case EToken.AT:
						DealWithParameter(expr);
						break;
					// A LIST returns its elements at once without updating lastToken, leaving the
					// scanner on the list's closing parenthesis.
					case EToken.LIST:
						//LIST (1, 2, 3)
						return DealWithList();
					case EToken.GREATERTHAN:
					case EToken.LESSTHAN:
						DealWithComparators(expr);
						break;
					case EToken.EQUAL:
					case EToken.AND:
					case EToken.OR:
					case EToken.OPENPAREN:
					case EToken.CLOSEPAREN:
					case EToken.PLUS:
					case EToken.MINUS:
					case EToken.TIMES:
					case EToken.DIVIDE:
					case EToken.DOUBLEQUOTE:
						expr.AddToExpression(Token.Get(curToken).CSharpTranslation);
						break;
					case EToken.TEXT:
					case EToken.NUMBER:
						expr.AddToExpression(scanner.TokenText);
						break;
					case EToken.QUOTEDTEXT:
						expr.AddToExpression(DealWithQuotedText());
						break;
					case EToken.ATTRIBUTE:
						expr.AddToExpression(DealWithAttribute());
						break;
					default:
						throw new InterpretationException(string.Format("'{0}' was not expected where it was found.", scanner.TokenText));
				}
				curToken = scanner.GetNextToken();
			}
			lastToken = curToken;
			return EvaluateExpression(expr.ExprText, resultType);
		}

		/// <summary>
		/// Reads from the token after = up to a semicolon or the end of the script; the semicolon
		/// ends the loop and is not emitted.
		/// </summary>
		protected string BuildRightHandSideExpression()
		{
			ExpressionText expr = new ExpressionText();
			EToken curToken = scanner.GetNextToken();
			while (curToken != EToken.SEMICOLON && curToken != EToken.NONE)
			{
				switch (curToken)
				{
					case EToken.UNDERSCORE:
						DealWithUnderscoreRule(expr);
						break;
					case EToken.RULE:
						DealWithRuleDotRule(expr);
						break;
					case EToken.AT:
						DealWithParameter(expr);
						break;
					case EToken.IS:
						DealWithIs(expr);
						break;
					case EToken.GREATERTHAN:
					case EToken.LESSTHAN:
						DealWithComparators(expr);
						break;
					case EToken.EQUAL:
					case EToken.AND:
					case EToken.OR:
					case EToken.OPENPAREN:
					case EToken.CLOSEPAREN:
					case EToken.COMMA:
					case EToken.DOT:
					case EToken.PLUS:
					case EToken.MINUS:
					case EToken.TIMES:
					case EToken.DIVIDE:
					case EToken.OPENBRACE:
					case EToken.CLOSEBRACE:
					case EToken.SEMICOLON:
					case EToken.DOUBLEQUOTE:
						expr.AddToExpression(Token.Get(curToken).CSharpTranslation);
						break;
					case EToken.TEXT:
					case EToken.NUMBER:
						expr.AddToExpression(scanner.TokenText);
						break;
					case EToken.QUOTEDTEXT:
						expr.AddToExpression(DealWithQuotedText());
						break;
					case EToken.ATTRIBUTE:
						expr.AddToExpression(DealWithAttribute());
						break;
					default:
						throw new InterpretationException(string.Format("'{0}' was not expected where it was found.", scanner.TokenText));
				}
				curToken = scanner.GetNextToken();
			}
			return expr.ExprText;
		}

		/// <summary>
		/// Reads a condition or branch up to THEN, ELSE or ENDIF and returns the stop token through
		/// blockEndToken. A nested IF is handled by a recursive call that consumes its own ENDIF. A
		/// script that ends inside the block reaches the default case and throws.
		/// </summary>
		protected object BuildIfExpression(ref EToken blockEndToken, ResultType resultType)
		{
			ExpressionText expr = new ExpressionText();
			EToken curToken = scanner.GetNextToken();
			while (!(curToken == EToken.THEN || curToken == EToken.ELSE || curToken == EToken.ENDIF))
			{
				switch (curToken)
				{
					case EToken.UNDERSCORE:
						DealWithUnderscoreRule(expr);
						break;
					case EToken.RULE:
						DealWithRuleDotRule(expr);
						break;
					case EToken.AT:
						DealWithParameter(expr);
						break;
					case EToken.SET:
						DealWithSet(expr);
						break;
					case EToken.LIST:
						// Returns at once, leaving blockEndToken unchanged.
						return DealWithList();
					case EToken.GREATERTHAN:
					case EToken.LESSTHAN:
						DealWithComparators(expr);
						break;
					case EToken.EQUAL:
					case EToken.AND:
					case EToken.OR:
					case EToken.OPENPAREN:
					case EToken.CLOSEPAREN:
					case EToken.PLUS:
					case EToken.MINUS:
					case EToken.TIMES:
					case EToken.DIVIDE:
					case EToken.DOUBLEQUOTE:
						expr.AddToExpression(Token.Get(curToken).CSharpTranslation);
						break;
					case EToken.TEXT:
					case EToken.NUMBER:
						expr.AddToExpression(scanner.TokenText);
						break;
					case EToken.QUOTEDTEXT:
						expr.AddToExpression(DealWithQuotedText());
						break;
					case EToken.ATTRIBUTE:
						expr.AddToExpression(DealWithAttribute());
						break;
					case EToken.IS:
						DealWithIs(expr);
						break;
					case EToken.IF:
						DealWithIf(expr);
						break;
					default:
						throw new InterpretationException(string.Format("'{0}' was not expected where it was found.", scanner.TokenText));
				}
				curToken = scanner.GetNextToken();
			}
			blockEndToken = curToken;

			// The block is evaluated now with the requested type; a String result comes back
			// requoted so it can be spliced in.
			return EvaluateIntermediateExpression(expr.ExprText, resultType);
		}

		#endregion


	}
}
