/*
 * Turns a skill formula into a number in three passes: the text is cut into tokens the factory
 * names, the brackets and ':' separators are linked so each alternative knows its level and its
 * distance to the next one, and a two-stack evaluation walks the tokens, jumping ahead by a
 * separator's ToSkip when it is positive. Calculate wraps the formula in one more pair of brackets
 * first, so top-level alternatives belong to a bracket and the operator stack always has that
 * bracket at its bottom.
 */
namespace AbilityCalculator
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Evaluates a skill formula such as "20:35:50+abilitypower*0.4". Alternatives split by ':'
    /// stand for the skill levels 1, 2, 3... within their brackets, or within the whole formula;
    /// only the one for the current level is evaluated, and a level with no alternative gives 0.
    /// Operators keep their precedence and associativity, and an operator with no left operand,
    /// such as the '-' in "2*-3", applies to 0 and binds to the operand after it alone.
    /// </summary>
    public class AbilityInterpreter
    {
        private readonly AbilityTokenFactory factory = new AbilityTokenFactory();

        public float Calculate(string expression, InterpretationData data)
        {
            List<AbilityToken> tokens = Tokenize("(" + expression + ")", data);
            LinkSeparators(tokens, expression);
            return Evaluate(tokens);
        }

        private List<AbilityToken> Tokenize(string expression, InterpretationData data)
        {
            // Numbers are read with the current culture's decimal separator. Where that separator
            // is not '.', the '.' in "0.4" ends the number and is then tokenized as a character of
            // its own.
            string decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var tokens = new List<AbilityToken>();
            int pos = 0;
            while (pos < expression.Length)
            {
                char c = expression[pos];
                int start = pos;
                if (char.IsWhiteSpace(c))
                {
                    pos++;
                    continue;
                }
                if (char.IsDigit(c))
                {
                    while (pos < expression.Length)
                    {
                        if (char.IsDigit(expression[pos]))
                            pos++;
                        else if (string.CompareOrdinal(expression, pos, decimalSeparator, 0, decimalSeparator.Length) == 0)
                            pos += decimalSeparator.Length;
                        else
                            break;
                    }
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (pos < expression.Length && (char.IsLetterOrDigit(expression[pos]) || expression[pos] == '_'))
                        pos++;
                }
                else
                {
                    // Any other character is a token by itself, so a two-character operator would
                    // reach the factory as two tokens.
                    pos++;
                }

                string exact = expression.Substring(start, pos - start);
                AbilityToken token = this.factory.GetToken(exact, data);
                // Text the factory does not know fails the whole formula rather than being
                // skipped.
                if (token == null)
                    throw new FormatException("Unknown token '" + exact + "' in " + expression);
                tokens.Add(token);
            }
            return tokens;
        }

        /// <summary>
        /// Numbers the alternatives of each bracket from level 1 and tells each of them how far
        /// away the next one, or the closing bracket, is.
        /// </summary>
        private static void LinkSeparators(List<AbilityToken> tokens, string expression)
        {
            var open = new Stack<LeftBracket>();
            for (int i = 0; i < tokens.Count; i++)
            {
                var leftBracket = tokens[i] as LeftBracket;
                var separator = tokens[i] as Separator;
                if (leftBracket != null)
                {
                    // The bracket's own position is where the distance to its first ':' is
                    // measured from.
                    leftBracket.LastSeparatorPosition = i;
                    open.Push(leftBracket);
                }
                else if (separator != null || tokens[i] is RightBracket)
                {
                    if (open.Count == 0)
                        throw new FormatException("Unbalanced brackets in " + expression);
                    // A ':' belongs to the innermost open bracket, which stays open; a ')' closes
                    // it.
                    LeftBracket bracket = separator != null ? open.Peek() : open.Pop();
                    Separator last = bracket.LastSeparator;
                    // When a bracket's last separator is the bracket itself, a ')' leaves the
                    // bracket's NextSeparator unset. Example: "20:35" is tokenized as ( 20 : 35 )
                    // at positions 0 to 4. The ':' gives the bracket 2 - 0 = 2, and the ')' gives
                    // the ':' 4 - 2 = 2.
                    if (!ReferenceEquals(last, bracket) || separator != null)
                        last.NextSeparator = i - last.LastSeparatorPosition;
                    if (separator != null)
                    {
                        // Each ':' is one level above the alternative before it.
                        separator.Level = last.Level + 1;
                        separator.LastSeparatorPosition = i;
                        bracket.LastSeparator = separator;
                    }
                }
            }
            if (open.Count != 0)
                throw new FormatException("Unbalanced brackets in " + expression);
        }

        private static float Evaluate(List<AbilityToken> tokens)
        {
            var values = new Stack<float>();
            var operators = new Stack<AbilityToken>();
            // The value count at each open bracket, so the close can tell whether the bracket
            // produced anything.
            var valuesAtBracket = new Stack<int>();
            bool expectOperand = true;
            int i = 0;
            while (i < tokens.Count)
            {
                AbilityToken token = tokens[i];
                int skip = 0;
                if (token is AbilityValue)
                {
                    values.Push(((AbilityValue)token).Value);
                    expectOperand = false;
                }
                else if (token is Separator)
                {
                    if (token is LeftBracket)
                    {
                        operators.Push(token);
                        valuesAtBracket.Push(values.Count);
                    }
                    // A positive ToSkip moves past that many tokens from this separator, so the
                    // tokens in between are never evaluated.
                    skip = ((Separator)token).ToSkip;
                    expectOperand = true;
                }
                else if (token is RightBracket)
                {
                    while (!(operators.Peek() is LeftBracket))
                        Apply(operators.Pop(), values);
                    operators.Pop();
                    // A bracket that pushed no value, such as "()", yields 0.
                    if (values.Count == valuesAtBracket.Pop())
                        values.Push(0f);
                    // A function waits below its bracket and takes its arguments once the bracket
                    // closes.
                    if (operators.Count > 0 && operators.Peek() is AbilityFunction)
                        Apply(operators.Pop(), values);
                    expectOperand = false;
                }
                else if (token is AbilityFunction)
                {
                    operators.Push(token);
                }
                else
                {
                    var op = (OperatorBase)token;
                    if (expectOperand)
                    {
                        // The missing left operand is 0. In "2*-3", 0 is pushed and '-' goes on
                        // top of '*' without applying it. At ')' the '-' gives 0-3 = -3, then the
                        // '*' gives 2*-3 = -6.
                        values.Push(0f);
                    }
                    else
                    {
                        // Earlier operators that bind first are applied now. The loop stops at a
                        // bracket or a function, since neither is an OperatorBase.
                        while (operators.Peek() is OperatorBase && BindsFirst((OperatorBase)operators.Peek(), op))
                            Apply(operators.Pop(), values);
                    }
                    operators.Push(op);
                    expectOperand = true;
                }
                i += skip > 0 ? skip : 1;
            }
            // The outer bracket's close leaves the formula's value on top.
            return values.Pop();
        }

        private static bool BindsFirst(OperatorBase before, OperatorBase after)
        {
            // With equal precedence, a left-associative newcomer applies the earlier one first. So
            // "2-3-4" is (2-3)-4 = -5, not 2-(3-4) = 3.
            return before.Precedence > after.Precedence
                || (before.Precedence == after.Precedence && after.Associativity == Associativity.Left);
        }

        private static void Apply(AbilityToken token, Stack<float> values)
        {
            var op = token as OperatorBase;
            if (op != null)
            {
                // The right operand was pushed last, so it is popped first, which keeps '-' and
                // '/' in order.
                float right = values.Pop();
                float left = values.Pop();
                values.Push(op.Calculate(left, right));
                return;
            }

            var function = (AbilityFunction)token;
            var args = new float[function.OperandsCount];
            // The arguments are filled from the end, so args[0] is the earliest one pushed.
            for (int a = args.Length - 1; a >= 0; a--)
                args[a] = values.Pop();
            values.Push(function.Calculate(args));
        }
    }
}
