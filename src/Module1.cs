using System;
using System.Runtime.InteropServices;

namespace BARGAME
{
	// One round's figures, as Form2.ThreadProcSafe reads them.
	public unsafe struct pass_graph
	{
		public int numwon;
		public int numwinners;
		public double avgscore;
		public double bestscore;
		public int numdeaths;
		// 1 where that bar won this round.
		public fixed byte won[Town.maxbars];
	}

	public unsafe struct person
	{
		public const int numstrats = 4;
		// Strategy s predicts each bar's attendance as k[s] rounds ago (kind 0) or as the mean of
		// the last k[s] rounds (kind 1); advice is the bar it advises this round, -1 for home.
		public fixed int kind[numstrats];
		public fixed int k[numstrats];
		public fixed int score[numstrats];
		public fixed int advice[numstrats];
		public int choice;
		// Rounds running at an overcrowded bar.
		public int losses;
	}

	public unsafe struct Town
	{
		public const int maxbars = 16;
		public const int memory = 8;
		public const int deathrounds = 3;
		public int numbars;
		public int numpeople;
		public fixed int capacity[maxbars];
		// history[r * maxbars + b] is bar b's attendance r + 1 rounds ago; row 0 is the last round.
		public fixed int history[memory * maxbars];
		public person* people;
		public pass_graph stats;
	}

	public static unsafe class Module1
	{
		private static Random random = new Random();

		// A town of at most Town.maxbars bars; each bar holds 60% of the people split evenly.
		public static Town* maketown(int numbars, int numpeople)
		{
			Town* town = (Town*)Marshal.AllocHGlobal(sizeof(Town));
			*town = default(Town);
			town->numbars = numbars;
			town->numpeople = numpeople;
			town->people = (person*)Marshal.AllocHGlobal(numpeople * sizeof(person));
			for (int b = 0; b < numbars; b++)
			{
				town->capacity[b] = numpeople * 6 / 10 / numbars;
				for (int r = 0; r < Town.memory; r++)
				{
					town->history[r * Town.maxbars + b] = random.Next(numpeople / numbars + 1);
				}
			}
			for (int i = 0; i < numpeople; i++)
			{
				newcomer(town->people + i);
			}
			return town;
		}

		private static void newcomer(person* p)
		{
			for (int s = 0; s < person.numstrats; s++)
			{
				p->kind[s] = random.Next(2);
				p->k[s] = random.Next(1, Town.memory + 1);
				p->score[s] = 0;
			}
			p->losses = 0;
		}

		// The bar with the most predicted room, or -1 (home) when no bar has room.
		private static int advise(Town* town, person* p, int s)
		{
			int bar = -1;
			double most = 0;
			for (int b = 0; b < town->numbars; b++)
			{
				double predicted = 0;
				for (int r = p->kind[s] == 0 ? p->k[s] - 1 : 0; r < p->k[s]; r++)
				{
					predicted += town->history[r * Town.maxbars + b];
				}
				double room = town->capacity[b] - predicted / (p->kind[s] == 0 ? 1 : p->k[s]);
				if (room > most)
				{
					most = room;
					bar = b;
				}
			}
			return bar;
		}

		// Plays one round and returns the town's own figures of it.
		public static pass_graph* playround(Town* town)
		{
			for (int i = 0; i < town->numpeople; i++)
			{
				person* p = town->people + i;
				int best = 0;
				for (int s = 0; s < person.numstrats; s++)
				{
					p->advice[s] = advise(town, p, s);
					if (p->score[s] > p->score[best])
					{
						best = s;
					}
				}
				p->choice = p->advice[best];
			}
			for (int r = Town.memory - 1; r > 0; r--)
			{
				for (int b = 0; b < town->numbars; b++)
				{
					town->history[r * Town.maxbars + b] = town->history[(r - 1) * Town.maxbars + b];
				}
			}
			int* attendance = town->history;
			for (int b = 0; b < town->numbars; b++)
			{
				attendance[b] = 0;
			}
			for (int i = 0; i < town->numpeople; i++)
			{
				if (town->people[i].choice >= 0)
				{
					attendance[town->people[i].choice]++;
				}
			}
			pass_graph* stats = &town->stats;
			*stats = default(pass_graph);
			int full = 1;
			for (int b = 0; b < town->numbars; b++)
			{
				// A bar wins when it had guests and did not go over its capacity.
				if (attendance[b] > 0 && attendance[b] <= town->capacity[b])
				{
					stats->won[b] = 1;
					stats->numwon++;
					stats->numwinners += attendance[b];
				}
				if (attendance[b] < town->capacity[b])
				{
					full = 0;
				}
			}
			double sum = 0;
			stats->bestscore = double.MinValue;
			for (int i = 0; i < town->numpeople; i++)
			{
				person* p = town->people + i;
				for (int s = 0; s < person.numstrats; s++)
				{
					int a = p->advice[s];
					p->score[s] += (a < 0 ? full != 0 : attendance[a] <= town->capacity[a]) ? 1 : -1;
				}
				if (p->choice >= 0 && attendance[p->choice] > town->capacity[p->choice])
				{
					p->losses++;
				}
				else
				{
					p->losses = 0;
				}
				if (p->losses >= Town.deathrounds)
				{
					newcomer(p);
					stats->numdeaths++;
				}
				for (int s = 0; s < person.numstrats; s++)
				{
					sum += p->score[s];
					stats->bestscore = Math.Max(stats->bestscore, p->score[s]);
				}
			}
			stats->avgscore = sum / (town->numpeople * person.numstrats);
			return stats;
		}

		// Releases the town's people and, with flag 1, the town's own block, as a deleting destructor.
		public static void deletetown(Town* town, uint flags)
		{
			Marshal.FreeHGlobal((IntPtr)town->people);
			if ((flags & 1) != 0)
			{
				Marshal.FreeHGlobal((IntPtr)town);
			}
		}

		public static void deletegraph(double* graph)
		{
			Marshal.FreeHGlobal((IntPtr)graph);
		}
	}
}
