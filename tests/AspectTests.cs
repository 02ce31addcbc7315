/*
 * Runs methods marked with TelleRenQuality through Weaver.Invoke and checks both what each call
 * throws or returns and which entries the aspect sends on, found with WaitFor by their text. Each
 * scenario has a private fixture method below whose attribute picks the profile or log mode under
 * test, and the expected texts show how the aspect formats method names, arguments, limits and
 * results. The last two tests call IdGenerator and StopwatchTracker directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PostSharp.Aspects;
using TelleRen.Aspects;
using Xunit;
using static RedSupport.Tests.TestService;

namespace RedSupport.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, never in parallel.
    /// </summary>
    [Collection("RedSupport")]
    public class AspectTests
    {
        [Fact]
        public void WebControllerWrapsTheExceptionAndReportsItsProblemReference()
        {
            var ex = Assert.Throws<BackendException>(() => Weaver.Invoke(new Action<string>(FailingController), "shop 1"));

            // The reference is five lowercase letters and three digits, and the same reference
            // must open the reported event's text, which ties the thrown exception to its event.
            Match reference = Regex.Match(ex.Message, "^Failed: Load the orders - problem reference ([a-z]{5}[0-9]{3})$");
            Assert.True(reference.Success, ex.Message);
            Assert.IsType<InvalidOperationException>(ex.InnerException);
            var entry = WaitFor(e => e.eventType == "UnhandledException" && e.eventText.StartsWith("[QA:EXCP] " + reference.Groups[1].Value));
            Assert.Equal("[QA:EXCP] " + reference.Groups[1].Value + " - Unhandled exception in AspectTests.FailingController(\"shop 1\"): store down", entry.eventText);
            Assert.Equal("Error", entry.eventLevel);
        }

        [Fact]
        public void OtherProfilesWrapWithoutInnerOrLetTheExceptionThrough()
        {
            // BusinessLogic wraps without an inner exception, the default profile lets the
            // original exception through, and a BackendException passes unchanged even under
            // WebController.
            Assert.Null(Assert.Throws<BackendException>(() => Weaver.Invoke(new Action(FailingBusinessLogic))).InnerException);
            Assert.Equal("utility", Assert.Throws<InvalidOperationException>(() => Weaver.Invoke(new Action(FailingUtility))).Message);
            Assert.Equal("already safe", Assert.Throws<BackendException>(() => Weaver.Invoke(new Action(FailingSafely))).Message);
        }

        [Fact]
        public void OverrunsOfTimeAndResultCountAreReported()
        {
            // A fresh tag makes the event texts of this run unique among entries from other tests.
            string tag = Guid.NewGuid().ToString("N");
            Weaver.Invoke(new Action<string>(Slow), tag);
            // The aspect returns the body's result unchanged; 101 items is one over the limit of
            // 100.
            Assert.Equal(101, ((List<int>)Weaver.Invoke(new Func<string, List<int>>(TooMany), tag)).Count);

            // Slow sleeps 120 ms against a 50 ms limit; the 32-character tag appears cut to its
            // first 17 characters followed by "...".
            WaitFor(e => e.eventText != null && e.eventText.StartsWith("[QA:TIME] Time limit exceeded - is 50ms: AspectTests.Slow(\"" + tag.Substring(0, 17) + "...\")"));
            WaitFor(e => e.eventText != null && e.eventText.StartsWith("[QA:MAXR] Method num results exceeded maximum of 100: AspectTests.TooMany(")
                && e.eventText.EndsWith("result List`1[101]") && e.eventText.Contains(tag.Substring(0, 17)));
        }

        [Fact]
        public void StartAndFinishAreLoggedWithArgumentsAndResult()
        {
            string tag = "logged " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Weaver.Invoke returns the result boxed, so 3 is compared with a boxed int.
            Assert.Equal(3, Weaver.Invoke(new Func<string, int, int>(Logged), tag, 3));

            // String arguments are quoted and numbers are not, joined by a comma without a space.
            WaitFor(e => e.eventText == "Method starting: AspectTests.Logged(\"" + tag + "\",3)" && e.eventLevel == "Information");
            WaitFor(e => e.eventText != null && e.eventText.StartsWith("Method finished: AspectTests.Logged(\"" + tag + "\",3) - ")
                && e.eventText.EndsWith("ms, result 3"));
        }

        [Fact]
        public void GeneratedIdsAlternateConsonantsAndVowelsThenDigitsUsingEveryOne()
        {
            // z, u and 9 are the last consonant, vowel and digit, so a generator that never
            // reaches the end of a range fails here.
            string[] ids = Enumerable.Range(0, 2000).Select(i => IdGenerator.Generate()).ToArray();
            Assert.All(ids, id => Assert.Matches("^[bcdfghjklmnpqrstvwxyz][aeiou][bcdfghjklmnpqrstvwxyz][aeiou][bcdfghjklmnpqrstvwxyz][0-9]{3}$", id));
            string all = string.Concat(ids);
            Assert.Contains("z", all);
            Assert.Contains("u", all);
            Assert.Contains("9", all);

            // After 800,000 calls on eight threads at once, the next 100 ids must still all
            // differ.
            Parallel.For(0, 8, thread => { for (int i = 0; i < 100000; i++) IdGenerator.Generate(); });
            ids = Enumerable.Range(0, 100).Select(i => IdGenerator.Generate()).ToArray();
            Assert.Equal(ids.Length, ids.Distinct().Count());
        }

        [Fact]
        public void StopwatchTrackerKeepsOneStopwatchPerIdUntilRemoved()
        {
            // The same id gives the same stopwatch until Remove, after which a new one is made.
            var first = StopwatchTracker.Get(17);
            Assert.Same(first, StopwatchTracker.Get(17));
            Assert.NotSame(first, StopwatchTracker.Get(18));
            StopwatchTracker.Remove(17);
            Assert.NotSame(first, StopwatchTracker.Get(17));
        }

        [TelleRenQuality(QualityProfile.WebController)]
        [Description("Load the orders")]
        private static void FailingController(string name)
        {
            throw new InvalidOperationException("store down");
        }

        [TelleRenQuality(QualityProfile.BusinessLogic)]
        private static void FailingBusinessLogic()
        {
            throw new InvalidOperationException("business");
        }

        /// <summary>
        /// With no profile argument the exception passes through unwrapped and the 50 ms time limit
        /// applies.
        /// </summary>
        [TelleRenQuality]
        private static void FailingUtility()
        {
            throw new InvalidOperationException("utility");
        }

        [TelleRenQuality(QualityProfile.WebController)]
        private static void FailingSafely()
        {
            throw new BackendException("already safe");
        }

        [TelleRenQuality]
        private static void Slow(string tag)
        {
            Thread.Sleep(120);
        }

        [TelleRenQuality(QualityProfile.WebController)]
        private static List<int> TooMany(string tag)
        {
            return Enumerable.Range(0, 101).ToList();
        }

        [TelleRenQuality(LogMode = MethodLogMode.StartAndFinish)]
        private static int Logged(string tag, int count)
        {
            return count;
        }
    }
}
