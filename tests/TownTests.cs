/*
 * Plays Module1 towns directly, without a form. One test recounts every round's figures from the
 * people and compares them with playround's. onebar builds a town whose choices are fixed, so the
 * winning, scoring and dying rules can be checked with exact numbers.
 */
using Xunit;

namespace BARGAME
{
	public unsafe class TownTests
	{
		[Fact]
		public void roundfiguresagreewiththetown()
		{
			Town* town = Module1.maketown(3, 100);
			for (int round = 0; round < 50; round++)
			{
				pass_graph* stats = Module1.playround(town);
				int won = 0;
				int winners = 0;
				for (int b = 0; b < town->numbars; b++)
				{
					int guests = 0;
					for (int i = 0; i < town->numpeople; i++)
					{
						guests += town->people[i].choice == b ? 1 : 0;
					}
					// Row 0 of history holds the round just played.
					Assert.Equal(guests, town->history[b]);
					won += stats->won[b];
					winners += stats->won[b] * guests;
				}
				double sum = 0;
				double best = double.MinValue;
				for (int i = 0; i < town->numpeople; i++)
				{
					for (int s = 0; s < person.numstrats; s++)
					{
						sum += town->people[i].score[s];
						best = System.Math.Max(best, town->people[i].score[s]);
					}
				}
				Assert.Equal(won, stats->numwon);
				Assert.Equal(winners, stats->numwinners);
				// Each person sits in at most one bar.
				Assert.True(stats->numwinners <= town->numpeople);
				Assert.Equal(sum / (town->numpeople * person.numstrats), stats->avgscore, 9);
				Assert.Equal(best, stats->bestscore);
				Assert.True(stats->bestscore >= stats->avgscore);
			}
			Module1.deletetown(town, 1u);
		}

		// One bar of the given capacity and 10 people: 0-4 expect it as last round (empty) and go,
		// 5-9 as two rounds ago (10 guests) and stay home.
		private static Town* onebar(int capacity)
		{
			Town* town = Module1.maketown(1, 10);
			// The capacity must be 1 to 9 so that only the first five see room.
			town->capacity[0] = capacity;
			town->history[0] = 0;
			town->history[Town.maxbars] = 10;
			for (int i = 0; i < 10; i++)
			{
				for (int s = 0; s < person.numstrats; s++)
				{
					// Giving every strategy the same advice makes each choice independent of the
					// scores.
					town->people[i].kind[s] = 0;
					town->people[i].k[s] = i < 5 ? 1 : 2;
				}
			}
			return town;
		}

		[Fact]
		public void barwinsuptoitscapacityandadviceisscored()
		{
			Town* town = onebar(5);
			pass_graph* stats = Module1.playround(town);
			// Five guests at capacity 5 win, since attendance may equal capacity.
			Assert.Equal(1, stats->numwon);
			Assert.Equal(1, stats->won[0]);
			Assert.Equal(5, stats->numwinners);
			Assert.Equal(1, town->people[0].score[0]);
			// The bar was full, so home was right.
			Assert.Equal(1, town->people[9].score[0]);
			Module1.deletetown(town, 1u);
			town = onebar(6);
			stats = Module1.playround(town);
			// At capacity 6, 5 guests leave room, so full is cleared and home advice scores -1.
			Assert.Equal(5, stats->numwinners);
			Assert.Equal(1, town->people[0].score[0]);
			Assert.Equal(-1, town->people[9].score[0]);
			Module1.deletetown(town, 1u);
		}

		[Fact]
		public void overcrowdedguestsloseanddie()
		{
			Town* town = onebar(4);
			pass_graph* stats = null;
			for (int round = 1; round <= Town.deathrounds; round++)
			{
				// playround shifts history, so it is reset each round to keep the choices the
				// same.
				town->history[0] = 0;
				town->history[Town.maxbars] = 10;
				stats = Module1.playround(town);
				Assert.Equal(0, stats->numwon);
				Assert.Equal(0, stats->won[0]);
				Assert.Equal(0, stats->numwinners);
				if (round < Town.deathrounds)
				{
					Assert.Equal(0, stats->numdeaths);
					Assert.Equal(-round, town->people[0].score[0]);
				}
			}
			// On their third loss the five guests become newcomers with scores reset to 0. The
			// five at home gained 1 a round, because 5 guests at capacity 4 keep full set.
			Assert.Equal(5, stats->numdeaths);
			for (int i = 0; i < 10; i++)
			{
				for (int s = 0; s < person.numstrats; s++)
				{
					Assert.Equal(i < 5 ? 0 : Town.deathrounds, town->people[i].score[s]);
				}
				Assert.Equal(0, town->people[i].losses);
			}
			Module1.deletetown(town, 1u);
		}
	}
}
