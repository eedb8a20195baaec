/*
 * Times FractalTerrain1 construction against FractalTerrain2 construction plus vertex generation
 * at 8 subdivisions, then prints both durations and their ratio; it asserts nothing.
 */
using System;
using NUnit.Framework;
using Aardvark.Util;

namespace FractalTerrainDemo
{
  [TestFixture]
  public class TerrainGen_PerformanceTest
  {
    [Test]
    public void compare()
    {
      int size = 8;
      double t1, t2;
      HighPerfTimer timer = new HighPerfTimer();
      timer.Start();
      {
        new FractalTerrain1(size);
      }
      timer.Stop();
      t1 = timer.Duration;
      Console.WriteLine("FractalTerrain1 (creating vertices for " + size + " subdivisions): [ "+t1+" ]");

      timer.Start();
      {
        FractalTerrain2 ft2 = new FractalTerrain2(size);
        ft2.generate_vertices();
      }
      timer.Stop();
      t2 = timer.Duration;
      Console.WriteLine("FractalTerrain2 (creating vertices for " + size + " subdivisions): [ " + t2 + " ]");

      // A ratio above 1 means FractalTerrain2 took less time; for example, 0.6 / 0.2 gives 3.
      Console.WriteLine("Speedup by" + (t1 / t2));
      Console.WriteLine("---------------------------------------------------");
    }

  }
}
