using System;
using System.Linq;
using B83.ExpressionParser;
using Xunit;

namespace Tests
{
    /// <summary>The expression parser (stubs/B83/ExpressionParser) on the text DiceExpression hands it.</summary>
    public class ParserTests
    {
        static double Eval(string text, int seed = 1)
        {
            return new ExpressionParser(seed).EvaluateExpression(text).Value;
        }

        [Theory]
        [InlineData("4+3", 7)]
        [InlineData("7-2*3", 1)]
        [InlineData("10÷2×3", 15)]
        [InlineData("8/2/2", 2)]
        [InlineData("49/49", 1)]
        [InlineData("2^3^2", 512)]
        [InlineData("2^-1", 0.5)]
        [InlineData("-2^2", -4)]
        [InlineData("5--3", 8)]
        [InlineData("2*-3", -6)]
        [InlineData("+4", 4)]
        [InlineData("4*1+2", 6)]
        [InlineData(" ( (1 + 2) ) * 2 ", 6)]
        public void OperatorsFollowPrecedenceAndAssociativity(string text, double expected)
        {
            Assert.Equal(expected, Eval(text));
        }

        [Theory]
        [InlineData("1E+20+1", 1e20)]
        [InlineData("1.5E-07*2", 3e-7)]
        [InlineData("1.", 1)]
        [InlineData("007", 7)]
        [InlineData("NaN+1", double.NaN)]
        [InlineData("Infinity", double.PositiveInfinity)]
        [InlineData("-Infinity", double.NegativeInfinity)]
        [InlineData("NegativeInfinity+1", double.NegativeInfinity)]
        [InlineData("1/0", double.PositiveInfinity)]
        [InlineData("PI*2", 2 * Math.PI)]
        public void NumbersAreReadInInvariantFormAsResultsAreFedBack(string text, double expected)
        {
            Assert.Equal(expected, Eval(text), 12);
        }

        [Theory]
        [InlineData("4+ ", 4)]
        [InlineData("4- ", 4)]
        [InlineData(" *3", 3)]
        [InlineData(" ", 0)]
        [InlineData("×", 0)]
        [InlineData("max( ,3)", 3)]
        [InlineData("(1,2)", 1)]
        public void BlankOperandsAreDroppedAndAListIsItsFirstValue(string text, double expected)
        {
            Assert.Equal(expected, Eval(text));
        }

        [Theory]
        [InlineData("rounddown(2.7)", 2)]
        [InlineData("rdown(2.7)", 2)]
        [InlineData("floor(-2.5)", -3)]
        [InlineData("roundup(2.1)", 3)]
        [InlineData("rup(2.1)", 3)]
        [InlineData("ceiling(2.1)", 3)]
        [InlineData("ceil(2.1)", 3)]
        [InlineData("round(2.5)", 3)]
        [InlineData("round(-2.5)", -3)]
        [InlineData("trunc(-2.7)", -2)]
        [InlineData("truncate(2.7)", 2)]
        [InlineData("roundtozero(-2.7)", -2)]
        [InlineData("roundfromzero(-2.1)", -3)]
        [InlineData("sign(-4)", -1)]
        [InlineData("roundtoeven(3.2)", 4)]
        [InlineData("roundeven(1.9)", 2)]
        [InlineData("reven(-2.9)", -2)]
        [InlineData("roundtoodd(4.5)", 5)]
        [InlineData("roundodd(3.9)", 3)]
        [InlineData("rodd(-2)", -3)]
        [InlineData("sqrt(16)+4", 8)]
        [InlineData("pow(2,10)", 1024)]
        [InlineData("abs(-3)", 3)]
        [InlineData("mod(7,3)", 1)]
        [InlineData("mod(-1,6)", 5)]
        [InlineData("ln(1)", 0)]
        [InlineData("exp(0)", 1)]
        [InlineData("sin(PI/2)", 1)]
        [InlineData("cos(0)", 1)]
        [InlineData("tan(0)", 0)]
        [InlineData("tanh(0)", 0)]
        [InlineData("asin(1)", Math.PI / 2)]
        [InlineData("acos(1)", 0)]
        [InlineData("atan(1)", Math.PI / 4)]
        [InlineData("atan2(1,-1)", 3 * Math.PI / 4)]
        [InlineData("min(4,2,8)", 2)]
        [InlineData("max(4,2,8)", 8)]
        [InlineData("clamp(4,5,15)", 5)]
        [InlineData("clamp(20,5,15)", 15)]
        [InlineData("lerp(0,10,0.25)", 2.5)]
        [InlineData("dnda2m(15)", 2)]
        [InlineData("dnda2m(8)", -1)]
        [InlineData("dndl2p(5)", 3)]
        [InlineData("dndl2p(17)", 6)]
        [InlineData("lanll2g(3)", 2)]
        [InlineData("check(5,5)", 1)]
        [InlineData("check(4,5)", 0)]
        [InlineData("max(1+2,0)", 3)]
        public void FunctionsGiveTheirValues(string text, double expected)
        {
            Assert.Equal(expected, Eval(text), 12);
        }

        [Theory]
        [InlineData("compare(rogue,rogue)", 1)]
        [InlineData("compare(rogue,bard)", 0)]
        [InlineData("compare(1+2,3.0)", 1)]
        [InlineData("compare( ,Heads)", 0)]
        public void CompareIsNumericForNumbersElseOnText(string text, double expected)
        {
            Assert.Equal(expected, Eval(text));
        }

        [Fact]
        public void RndIsUniformInItsRangeAndFollowsTheSeed()
        {
            const string text = "rnd()*1000000+rnd(6)+rnd(10,20)";
            Assert.Equal(Eval(text, 42), Eval(text, 42));
            Assert.NotEqual(Eval(text, 42), Eval(text, 43));
            for (int seed = 0; seed < 200; seed++)
            {
                double value = Eval("rnd(1,6)", seed);
                Assert.True(value >= 1 && value < 6);
                Assert.NotEqual(0, Eval("rnd(1,6)-rnd(1,6)", seed));
            }
        }

        [Theory]
        [InlineData("?*2")]
        [InlineData("(1+2")]
        [InlineData("1)")]
        [InlineData("<color=white>[Parse Error: <i>missing ')'</i>]</color>+1")]
        [InlineData("rogue")]
        [InlineData("2PI")]
        [InlineData("1.2.3")]
        [InlineData("sqrt(1,2)")]
        [InlineData("clamp( ,5,15)")]
        [InlineData("max 3")]
        [InlineData("compare(1)")]
        public void UnreadableTextThrowsAShortPlainMessage(string text)
        {
            Exception e = Assert.ThrowsAny<Exception>(() => Eval(text));
            Assert.InRange(e.Message.Length, 1, 40);
            Assert.DoesNotContain("<", e.Message);
        }

        [Theory]
        [InlineData("(", "1", ")")]
        [InlineData("-", "1", "")]
        [InlineData("2^", "2", "")]
        [InlineData("1/", "1", "")]
        [InlineData("compare(", "1", ",1)")]
        public void NestingIsLimitedInsteadOfOverflowingTheStack(string open, string middle, string close)
        {
            Func<int, string> nest = n => string.Concat(Enumerable.Repeat(open, n)) + middle + string.Concat(Enumerable.Repeat(close, n));
            Eval(nest(50));
            Assert.ThrowsAny<Exception>(() => Eval(nest(100000)));
        }
    }
}
