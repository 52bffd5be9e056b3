// Small replacement for the outside expression parser B83.ExpressionParser (not served by any registry): written from its callers.
// DiceExpression.cs hands it the roll's text and reads one number back. The sum, product and argument-list
// nodes are the ones in src/B83/ExpressionParser/VariableStuff.cs, which is compiled beside this file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace B83.ExpressionParser
{
    public interface IValue
    {
        double Value { get; }
    }

    public class Expression
    {
        public double Value { get; private set; }

        internal Expression(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// Recursive descent, lowest precedence first:
    ///   list    := sum (',' sum)*             a list stands for its first value (MultiParameterList)
    ///   sum     := term (('+'|'-') term)*
    ///   term    := unary (('*'|'×'|'/'|'÷') unary)*
    ///   unary   := ('+'|'-') unary | power
    ///   power   := primary ('^' unary)?        so '^' is right-associative and 2^-1 works
    ///   primary := number | NaN | Infinity | NegativeInfinity | PI | name '(' list ')' | '(' list ')'
    /// Blanks are skipped. A blank operand, term or argument (the game passes " " for a text face) is dropped,
    /// so an empty sum is 0. Nesting deeper than MaxDepth throws instead of overflowing the stack.
    /// </summary>
    public class ExpressionParser
    {
        const int MaxDepth = 200;

        static readonly Dictionary<string, (int min, int max, Func<double[], double> f)> functions =
            new Dictionary<string, (int, int, Func<double[], double>)>();

        readonly Random rng;
        string text;
        int pos;
        int depth;

        static void Add(string names, int min, int max, Func<double[], double> f)
        {
            foreach (string name in names.Split(' '))
                functions[name] = (min, max, f);
        }

        static ExpressionParser()
        {
            Add("rounddown rdown floor", 1, 1, a => Math.Floor(a[0]));
            Add("roundup rup ceiling ceil", 1, 1, a => Math.Ceiling(a[0]));
            Add("round", 1, 1, a => Math.Round(a[0], MidpointRounding.AwayFromZero));
            Add("trunc truncate roundtozero", 1, 1, a => Math.Truncate(a[0]));
            Add("roundfromzero", 1, 1, a => a[0] < 0 ? Math.Floor(a[0]) : Math.Ceiling(a[0]));
            Add("roundtoeven roundeven reven", 1, 1, a => 2 * Math.Round(a[0] / 2, MidpointRounding.AwayFromZero));
            Add("roundtoodd roundodd rodd", 1, 1, a => a[0] < 0 ? -2 * Math.Floor(-a[0] / 2) - 1 : 2 * Math.Floor(a[0] / 2) + 1);
            Add("sign", 1, 1, a => double.IsNaN(a[0]) ? a[0] : Math.Sign(a[0]));
            Add("sqrt", 1, 1, a => Math.Sqrt(a[0]));
            Add("pow", 2, 2, a => Math.Pow(a[0], a[1]));
            Add("abs", 1, 1, a => Math.Abs(a[0]));
            Add("mod", 2, 2, a => { double r = a[0] % a[1]; return r != 0 && (r < 0) != (a[1] < 0) ? r + a[1] : r; });
            Add("ln", 1, 1, a => Math.Log(a[0]));
            Add("exp", 1, 1, a => Math.Exp(a[0]));
            Add("sin", 1, 1, a => Math.Sin(a[0]));
            Add("cos", 1, 1, a => Math.Cos(a[0]));
            Add("tan", 1, 1, a => Math.Tan(a[0]));
            Add("tanh", 1, 1, a => Math.Tanh(a[0]));
            Add("asin", 1, 1, a => Math.Asin(a[0]));
            Add("acos", 1, 1, a => Math.Acos(a[0]));
            Add("atan", 1, 1, a => Math.Atan(a[0]));
            Add("atan2", 2, 2, a => Math.Atan2(a[0], a[1]));
            Add("min", 1, int.MaxValue, a => a.Aggregate(Math.Min));
            Add("max", 1, int.MaxValue, a => a.Aggregate(Math.Max));
            Add("clamp", 3, 3, a => a[0] < a[1] ? a[1] : a[0] > a[2] ? a[2] : a[0]);
            Add("lerp", 3, 3, a => a[0] + (a[1] - a[0]) * a[2]);
            Add("rnd", 0, 2, null); // the instance's seeded generator: see Rnd
            Add("dnda2m", 1, 1, a => Math.Floor((a[0] - 10) / 2));
            Add("dndl2p", 1, 1, a => 2 + Math.Floor((a[0] - 1) / 4));
            Add("lanll2g", 1, 1, a => Math.Ceiling(a[0] / 2));
            Add("check", 2, 2, a => a[0] >= a[1] ? 1 : 0);
        }

        public ExpressionParser(int seed)
        {
            rng = new Random(seed);
        }

        public Expression EvaluateExpression(string expression)
        {
            text = expression;
            pos = 0;
            depth = 0;
            IValue root = AsOne(ParseList());
            Peek();
            if (pos < text.Length)
                throw Unexpected();
            return new Expression(root == null ? 0 : root.Value);
        }

        List<IValue> ParseList()
        {
            var items = new List<IValue>();
            do
            {
                IValue v = ParseSum();
                if (v != null)
                    items.Add(v);
            } while (Accept(','));
            return items;
        }

        static IValue AsOne(List<IValue> items)
        {
            return items.Count == 0 ? null : items.Count == 1 ? items[0] : new MultiParameterList(items.ToArray());
        }

        IValue ParseSum()
        {
            var terms = new List<IValue>();
            bool minus = false;
            while (true)
            {
                IValue t = ParseTerm();
                if (t != null)
                    terms.Add(minus ? Negate(t) : t);
                if (Accept('+'))
                    minus = false;
                else if (Accept('-'))
                    minus = true;
                else
                    break;
            }
            return terms.Count == 0 ? null : terms.Count == 1 ? terms[0] : new OperationSum(terms.ToArray());
        }

        IValue ParseTerm()
        {
            int depth0 = depth;
            var factors = new List<IValue>();
            bool divide = false;
            while (true)
            {
                IValue f = ParseUnary();
                if (f != null && divide && factors.Count > 0)
                {
                    // Each quotient nests the term so far one level deeper, so it counts as nesting.
                    Enter();
                    IValue dividend = Product(factors);
                    factors.Clear();
                    factors.Add(new Call(a => a[0] / a[1], dividend, f));
                }
                else if (f != null)
                    factors.Add(f);
                if (Accept('*') || Accept('×'))
                    divide = false;
                else if (Accept('/') || Accept('÷'))
                    divide = true;
                else
                    break;
            }
            depth = depth0;
            return Product(factors);
        }

        static IValue Product(List<IValue> factors)
        {
            return factors.Count == 0 ? null : factors.Count == 1 ? factors[0] : new OperationProduct(factors.ToArray());
        }

        IValue ParseUnary()
        {
            Enter();
            IValue v;
            if (Accept('-'))
            {
                v = ParseUnary();
                if (v != null)
                    v = Negate(v);
            }
            else if (Accept('+'))
                v = ParseUnary();
            else
                v = ParsePower();
            depth--;
            return v;
        }

        IValue ParsePower()
        {
            IValue b = ParsePrimary();
            if (!Accept('^'))
                return b;
            IValue e = ParseUnary();
            return b == null ? e : e == null ? b : new Call(a => Math.Pow(a[0], a[1]), b, e);
        }

        IValue ParsePrimary()
        {
            char c = Peek();
            if (pos >= text.Length || "*×/÷^,)".IndexOf(c) >= 0)
                return null; // blank operand
            if (c == '(')
            {
                pos++;
                IValue v = AsOne(ParseList());
                Expect(')');
                return v;
            }
            if (IsDigit(c) || c == '.')
                return new Number(ReadNumber());
            if (char.IsLetter(c))
                return ParseWord();
            throw Unexpected();
        }

        double ReadNumber()
        {
            int start = pos;
            while (pos < text.Length && (IsDigit(text[pos]) || text[pos] == '.'))
                pos++;
            if (pos < text.Length && (text[pos] == 'E' || text[pos] == 'e'))
            {
                int e = pos + 1;
                if (e < text.Length && (text[e] == '+' || text[e] == '-'))
                    e++;
                if (e < text.Length && IsDigit(text[e]))
                    for (pos = e; pos < text.Length && IsDigit(text[pos]); pos++) { }
            }
            string s = text.Substring(start, pos - start);
            double v;
            if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                throw new FormatException("bad number '" + s + "'");
            return v;
        }

        IValue ParseWord()
        {
            int start = pos;
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                pos++;
            string name = text.Substring(start, pos - start);
            switch (name)
            {
                case "NaN": return new Number(double.NaN);
                case "Infinity": return new Number(double.PositiveInfinity);
                case "NegativeInfinity": return new Number(double.NegativeInfinity);
                case "PI": return new Number(Math.PI);
                case "compare": Expect('('); return ParseCompare();
            }
            (int min, int max, Func<double[], double> f) fn;
            if (!functions.TryGetValue(name, out fn))
                throw new FormatException("unknown word '" + name + "'");
            Expect('(');
            List<IValue> args = ParseList();
            Expect(')');
            if (args.Count < fn.min || args.Count > fn.max)
                throw new FormatException("wrong number of arguments for " + name);
            return new Call(fn.f ?? Rnd, args.ToArray());
        }

        /// <summary>
        /// compare(a,b) is 1 when a equals b: as numbers when both read as expressions, else as their text
        /// (a quoted string reaches the parser without its quotes, e.g. "compare(rogue,rogue)").
        /// </summary>
        IValue ParseCompare()
        {
            var texts = new List<string>();
            var values = new List<IValue>();
            do
            {
                int start = pos;
                IValue v = TryArgument();
                if (v == null)
                    for (int level = 0; pos < text.Length && (level > 0 || (text[pos] != ',' && text[pos] != ')')); pos++)
                        level += text[pos] == '(' ? 1 : text[pos] == ')' ? -1 : 0;
                texts.Add(text.Substring(start, pos - start).Trim());
                values.Add(v);
            } while (Accept(','));
            Expect(')');
            if (texts.Count != 2)
                throw new FormatException("wrong number of arguments for compare");
            if (values[0] == null || values[1] == null)
                return new Number(texts[0] == texts[1] ? 1 : 0);
            return new Call(a => a[0] == a[1] ? 1 : 0, values[0], values[1]);
        }

        /// <summary>An argument read as an expression, or null (position unchanged) when it is blank or is not one.</summary>
        IValue TryArgument()
        {
            int pos0 = pos, depth0 = depth;
            try
            {
                IValue v = ParseSum();
                if (Peek() == ',' || Peek() == ')')
                    return v;
            }
            catch (FormatException) when (depth <= MaxDepth)
            {
            }
            pos = pos0;
            depth = depth0;
            return null;
        }

        /// <summary>rnd() in [0,1), rnd(max) in [0,max), rnd(min,max) in [min,max), from the seeded generator.</summary>
        double Rnd(double[] a)
        {
            double r = rng.NextDouble();
            return a.Length == 0 ? r : a.Length == 1 ? r * a[0] : a[0] + r * (a[1] - a[0]);
        }

        void Enter()
        {
            if (++depth > MaxDepth)
                throw new FormatException("expression nested too deeply");
        }

        char Peek()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
            return pos < text.Length ? text[pos] : '\0';
        }

        bool Accept(char c)
        {
            if (Peek() != c)
                return false;
            pos++;
            return true;
        }

        void Expect(char c)
        {
            if (!Accept(c))
                throw pos < text.Length ? Unexpected() : new FormatException("missing '" + c + "'");
        }

        FormatException Unexpected()
        {
            char c = text[pos];
            // The message is shown as rich text, so markup characters are not echoed.
            return new FormatException(c == '<' || c == '>' ? "unexpected markup" : "unexpected '" + c + "'");
        }

        static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        static IValue Negate(IValue v)
        {
            return new Call(a => -a[0], v);
        }

        class Number : IValue
        {
            readonly double value;

            public Number(double value)
            {
                this.value = value;
            }

            public double Value { get { return value; } }
        }

        /// <summary>A function of its arguments' values, read left to right.</summary>
        class Call : IValue
        {
            readonly Func<double[], double> f;
            readonly IValue[] args;

            public Call(Func<double[], double> f, params IValue[] args)
            {
                this.f = f;
                this.args = args;
            }

            public double Value { get { return f(args.Select(a => a.Value).ToArray()); } }
        }
    }
}
