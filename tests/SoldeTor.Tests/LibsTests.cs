/*
 * Checks two small library helpers: SearchString's word matching with positive and minus-prefixed
 * negative terms, and LimitedSizeHashSet's eviction once full.
 */
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Base.Collections;
using Xunit;

namespace SoldeTor.Tests
{
	public class LibsTests
	{
		[Fact]
		public void SearchStringMatchesPositivesAndRejectsNegatives()
		{
			// Parses into two positive terms and one negative term. The first check passes because
			// the lowercasing transforms let each field match; 275 fails on the negative term, and
			// 276 fails because one positive term finds no field.
			var search = new SearchString("ann smi -test");
			Assert.True(search.Check(new[] { "Ann", "Smith" }, new System.Func<string, string>[] { s => s.ToLowerInvariant(), s => s.ToLowerInvariant() }));
			Assert.False(search.Check(new[] { "ann", "smith", "testing" }));
			Assert.False(search.Check(new[] { "ann", "jones" }));
			Assert.True(new SearchString("  ").Check(new[] { "anything" }));
			Assert.True(new SearchString("bob -x", SearchStringMatchTypes.Contains, SearchStringPositivesQueryTypes.Any).Check(new[] { "Jimbob" }));
		}

		[Fact]
		public void LimitedSizeHashSetDropsTheOldestWhenFull()
		{
			var set = new LimitedSizeHashSet<int>(2);
			set.Add(1);
			set.Add(2);
			// Re-adding an element already present does not make it newer, so adding the third
			// value evicts it as the oldest.
			set.Add(1);
			set.Add(3);
			Assert.False(set.Contains(1));
			Assert.True(set.Contains(2));
			Assert.True(set.Contains(3));
		}
	}
}
