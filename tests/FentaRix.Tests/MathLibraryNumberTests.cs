/*
 * Checks the MathLibrary number helpers. It covers splitting values by parity with a tolerance for
 * near-integers, rounding midpoints away from zero, splitting values into a signed integer part
 * and a positive decimal part, and building Fibonacci sequences from two given terms.
 */
using System.Collections.Generic;
using FentaRix.Library;
using Xunit;

namespace FentaRix.Tests
{
    public class MathLibraryNumberTests
    {
        [Fact]
        public void ExtractOddEvenNumbers_SplitsIntegersByParityAndKeepsTheRest()
        {
            // 4.0000000001 is taken as the integer 4 and lands among the evens, -3 counts as odd,
            // and 2.5 goes to NonIntegers.
            var result = MathLibrary.ExtractOddEvenNumbers(new List<double> { 1, 2, -3, 4.0000000001, 2.5 });

            Assert.Equal(new List<double> { 1, -3 }, result.OddNumbers);
            Assert.Equal(new List<double> { 2, 4.0000000001 }, result.EvenNumbers);
            Assert.Equal(new List<double> { 2.5 }, result.NonIntegers);
        }

        [Fact]
        public void RoundNumbers_RoundsMidpointsAwayFromZero()
        {
            Assert.Equal(new List<double> { 3, -3 }, MathLibrary.RoundNumbers(new List<double> { 2.5, -2.5 }, 0));
            // 0.125 is exact in binary, so the expected 0.13 shows away-from-zero rounding;
            // rounding to even would give 0.12.
            Assert.Equal(0.13, MathLibrary.RoundNumber(0.125, 2));
            // Here a negative digit count gives the same result as rounding to a whole number.
            Assert.Equal(2.0, MathLibrary.RoundNumber(1.5, -4));
        }

        [Fact]
        public void SplitNumbers_KeepsTheSignOnTheIntegerPart()
        {
            var result = MathLibrary.SplitNumbers(new List<double> { 3.25, -3.75 });

            Assert.Equal(new List<int> { 3, -3 }, result.IntegerParts);
            Assert.Equal(0.25, result.DecimalParts[0], 12);
            Assert.Equal(0.75, result.DecimalParts[1], 12);

            // -0.5 splits into integer 0 and decimal 0.5, so the decimal part is a magnitude, as
            // with -3.75 giving 0.75 above.
            MathLibrary.SplitNumber(-0.5, out int integerPart, out double decimalPart);
            Assert.Equal(0, integerPart);
            Assert.Equal(0.5, decimalPart);
        }

        [Fact]
        public void GenerateFibonacciSequence_StartsFromTheTwoTerms()
        {
            Assert.Equal(new List<double> { 2, 3, 5, 8, 13 }, MathLibrary.GenerateFibonacciSequence(2, 3, 5));
            // A count of 1 yields only the first term, and a count of 0 yields an empty list.
            Assert.Equal(new List<double> { 2 }, MathLibrary.GenerateFibonacciSequence(2, 3, 1));
            Assert.Empty(MathLibrary.GenerateFibonacciSequence(2, 3, 0));
        }
    }
}
