/*
 * Checks FractalTerrain2's grid layout, triangle indexing and height lookup against hand-worked
 * values. The expected vertices form a square of 2^n+1 points per side over the unit square. They
 * are stored row by row with x varying fastest, so n=0 gives the 4 corners, n=1 nine points spaced
 * 0.5 and n=2 twenty-five points spaced 0.25. The triangle tests expect two triangles, six
 * indices, per grid cell, and get_height is checked on a zero-iteration grid whose corner heights
 * are set by hand. Ring steps through the flat arrays, and test3 reads three consecutive values
 * from one.
 */
using System;
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace FractalTerrainDemo
{
  [TestFixture]
  public class FractalTerrain2Test
  {
    [Test]
    public void zero_iterations()
    {
      {
        FractalTerrain2 ft = new FractalTerrain2(0);
        
        ft.generate_vertices();
        foreach(V3f v in ft.vertices) {
          // The cast to V3d only affects what is printed; the assertions read the V3f components
          // directly.
          V3d v1 = (V3d) v;
          Console.WriteLine(v1);
        }
        
        // Size is the number of points per side, and its square gives the 4 vertices checked next.
        Assert.AreEqual(2, ft.Size);
        Assert.AreEqual(4, ft.vertices.Length);

        // Row y=0 comes first, so index = row * points per side + column: (1,0) is index 1 and
        // (0,1) is index 2.
        Assert.AreEqual(0,ft.vertices[0].m_x);
        Assert.AreEqual(0,ft.vertices[0].m_y);

        Assert.AreEqual(1,ft.vertices[1].m_x);
        Assert.AreEqual(0,ft.vertices[1].m_y);


        Assert.AreEqual(0,ft.vertices[2].m_x);
        Assert.AreEqual(1,ft.vertices[2].m_y);


        Assert.AreEqual(1,ft.vertices[3].m_x);
        Assert.AreEqual(1,ft.vertices[3].m_y);
      }
    }

    [Test]
    public void first_iteration()
    {
      {
        FractalTerrain2 ft = new FractalTerrain2(1);
        
        ft.generate_vertices();
        foreach(V3f v in ft.vertices) {
          Console.WriteLine(v);
        }

        // One subdivision adds the midpoints, giving 3 points per side, 3 * 3 = 9 vertices and
        // spacing 1/2.
        Assert.AreEqual(9, ft.vertices.Length);
        
        Assert.AreEqual(0,ft.vertices[0].m_x);
        Assert.AreEqual(0,ft.vertices[0].m_y);

        Assert.AreEqual(0.5,ft.vertices[1].m_x);
        Assert.AreEqual(0  ,ft.vertices[1].m_y);
        
        Assert.AreEqual(1   ,ft.vertices[2].m_x);
        Assert.AreEqual(0,ft.vertices[2].m_y);


        Assert.AreEqual(0.0,ft.vertices[3].m_x);
        Assert.AreEqual(0.5,ft.vertices[3].m_y);
        
        // Index 4 = row 1 * 3 + column 1, the centre of the unit square.
        Assert.AreEqual(0.5,ft.vertices[4].m_x);
        Assert.AreEqual(0.5,ft.vertices[4].m_y);

        Assert.AreEqual(1.0,ft.vertices[5].m_x);
        Assert.AreEqual(0.5,ft.vertices[5].m_y);

        
        Assert.AreEqual(0.0,ft.vertices[6].m_x);
        Assert.AreEqual(1.0,ft.vertices[6].m_y);

        Assert.AreEqual(0.5,ft.vertices[7].m_x);
        Assert.AreEqual(1.0,ft.vertices[7].m_y);

        Assert.AreEqual(1.0,ft.vertices[8].m_x);
        Assert.AreEqual(1.0,ft.vertices[8].m_y);
      }
    }


    [Test]
    public void second_iteration()
    {
      {
        FractalTerrain2 ft = new FractalTerrain2(2);
        
        ft.generate_vertices();
        foreach(V3f v in ft.vertices) {
          Console.WriteLine(v);
        }

        // Two subdivisions give 5 points per side, 25 vertices and spacing 0.25, checked below in
        // storage order.
        Assert.AreEqual(25, ft.vertices.Length);

        {
          // After reset(0) each next() moves one slot, so the calls below walk indices 0 through
          // 24 row by row.
          Ring<V3f> r = new Ring<V3f>(ft.vertices);
          r.reset(0);  Assert.AreEqual(0.00, r.current().m_x); Assert.AreEqual(0.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.25, r.current().m_x); Assert.AreEqual(0.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.50, r.current().m_x); Assert.AreEqual(0.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.75, r.current().m_x); Assert.AreEqual(0.00, r.current().m_y);
          r.next();    Assert.AreEqual(1.00, r.current().m_x); Assert.AreEqual(0.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.00, r.current().m_x); Assert.AreEqual(0.25, r.current().m_y);
          r.next();    Assert.AreEqual(0.25, r.current().m_x); Assert.AreEqual(0.25, r.current().m_y);
          r.next();    Assert.AreEqual(0.50, r.current().m_x); Assert.AreEqual(0.25, r.current().m_y);
          r.next();    Assert.AreEqual(0.75, r.current().m_x); Assert.AreEqual(0.25, r.current().m_y);
          r.next();    Assert.AreEqual(1.00, r.current().m_x); Assert.AreEqual(0.25, r.current().m_y);
          r.next();    Assert.AreEqual(0.00, r.current().m_x); Assert.AreEqual(0.50, r.current().m_y);
          r.next();    Assert.AreEqual(0.25, r.current().m_x); Assert.AreEqual(0.50, r.current().m_y);
          r.next();    Assert.AreEqual(0.50, r.current().m_x); Assert.AreEqual(0.50, r.current().m_y);
          r.next();    Assert.AreEqual(0.75, r.current().m_x); Assert.AreEqual(0.50, r.current().m_y);
          r.next();    Assert.AreEqual(1.00, r.current().m_x); Assert.AreEqual(0.50, r.current().m_y);
          r.next();    Assert.AreEqual(0.00, r.current().m_x); Assert.AreEqual(0.75, r.current().m_y);
          r.next();    Assert.AreEqual(0.25, r.current().m_x); Assert.AreEqual(0.75, r.current().m_y);
          r.next();    Assert.AreEqual(0.50, r.current().m_x); Assert.AreEqual(0.75, r.current().m_y);
          r.next();    Assert.AreEqual(0.75, r.current().m_x); Assert.AreEqual(0.75, r.current().m_y);
          r.next();    Assert.AreEqual(1.00, r.current().m_x); Assert.AreEqual(0.75, r.current().m_y);
          r.next();    Assert.AreEqual(0.00, r.current().m_x); Assert.AreEqual(1.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.25, r.current().m_x); Assert.AreEqual(1.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.50, r.current().m_x); Assert.AreEqual(1.00, r.current().m_y);
          r.next();    Assert.AreEqual(0.75, r.current().m_x); Assert.AreEqual(1.00, r.current().m_y);
          r.next();    Assert.AreEqual(1.00, r.current().m_x); Assert.AreEqual(1.00, r.current().m_y);
        }


      }
    }


    [Test]
    public void get_height()
    {
      // There is no generate_vertices call here: the vertex array exists after construction, and
      // only the Z values set below matter to get_height.
      FractalTerrain2 ft = new FractalTerrain2(0);

      // Corner heights 0, 1, 2, 3 at (0,0), (1,0), (0,1), (1,1) satisfy h(1,1) = h(1,0) + h(0,1),
      // so the interpolation reduces to the plane h = x + 2y, and every expected value below
      // follows from it.
      ft.vertices[0].Z = 0;
      ft.vertices[1].Z = 1;
      ft.vertices[2].Z = 2;
      ft.vertices[3].Z = 3;

      float delta = 0.00001f;

      // Corners are checked first with integer and then with float arguments.
      Assert.AreEqual(0, ft.get_height(0, 0), delta);
      Assert.AreEqual(1, ft.get_height(1, 0), delta);
      Assert.AreEqual(2, ft.get_height(0, 1), delta);
      Assert.AreEqual(3, ft.get_height(1, 1), delta);

      Assert.AreEqual(0, ft.get_height(0.0f, 0.0f), delta);
      Assert.AreEqual(1, ft.get_height(1.0f, 0.0f), delta);
      Assert.AreEqual(2, ft.get_height(0.0f, 1.0f), delta);
      Assert.AreEqual(3, ft.get_height(1.0f, 1.0f), delta);


      Assert.AreEqual(0.5f, ft.get_height(0.5f, 0),     delta);
      Assert.AreEqual(1.0f, ft.get_height(0,    0.5f),  delta);
      Assert.AreEqual(2.0f, ft.get_height(1,    0.5f),  delta);
      Assert.AreEqual(2.5f, ft.get_height(0.5f, 1),     delta);

      // Worked example: (0.2, 0.2) gives 0.2 + 2 * 0.2 = 0.6, and (0.8, 0.8) gives 0.8 + 1.6 =
      // 2.4.
      Assert.AreEqual(0.6f, ft.get_height(0.2f, 0.2f), delta);
      Assert.AreEqual(1.5f, ft.get_height(0.5f, 0.5f), delta);
      Assert.AreEqual(2.4f, ft.get_height(0.8f, 0.8f), delta);

      Assert.AreEqual(1.2f, ft.get_height(0.2f, 0.5f), delta);
      Assert.AreEqual(1.5f, ft.get_height(0.3f, 0.6f), delta);
      Assert.AreEqual(1.2f, ft.get_height(0.6f, 0.3f), delta);
      Assert.AreEqual(1.9f, ft.get_height(0.9f, 0.5f), delta);
      Assert.AreEqual(2.3f, ft.get_height(0.5f, 0.9f), delta);
      // (0.7, 0.1) gives 0.7 + 0.2 = 0.9, while the swapped (0.1, 0.7) gives 0.1 + 1.4 = 1.5, so
      // these asserts catch x and y being mixed up.
      Assert.AreEqual(0.9f, ft.get_height(0.7f, 0.1f), delta);
      Assert.AreEqual(1.5f, ft.get_height(0.1f, 0.7f), delta);
    }

   
    [Test]
    public void generate_triangles_0()
    {
      FractalTerrain2 ft = new FractalTerrain2(0);
      ft.generate_vertices();
      ft.generate_triangles();

      // One cell gives two triangles of three indices each: 6 entries.
      Assert.AreEqual(6, ft.triangles.Length);

      Ring<int> r = new Ring<int>(ft.triangles);

      r.each_n_tuple(
          3,
          delegate (int[] triangle) {
            Console.WriteLine("" + triangle[0] + "," + triangle[1] + "," + triangle[2]);
          });

      // Groups the flat index list into triples, so each current() is one triangle.
      Ring<int[]> r3 = r.n_tuple_ring(3);
      
      // The cell with corners 0 to 3 is split along the diagonal from 0 to 3, giving (0, 1, 3) and
      // then (0, 3, 2).
      int[] tr0 = {
          0,
          1,
          3
        };
      // NUnit compares the two arrays element by element.
      Assert.AreEqual(tr0, r3.current());
      r3.next();
      int[] tr1 = {
          0,
          3,
          2
        };
      Assert.AreEqual(tr1, r3.current());
      r3.next();
    }



    [Test]
    public void generate_triangles_1()
    {
      FractalTerrain2 ft = new FractalTerrain2(1);
      // Triangles are built without generate_vertices, so the expected index layout depends only
      // on the grid size.
      ft.generate_triangles();

      // A 3x3 grid has 2x2 cells, and each cell gives 6 indices: 24 in all.
      Assert.AreEqual(24, ft.triangles.Length);

      Ring<int> r = new Ring<int>(ft.triangles);
      r.each_n_tuple(
          3,
          delegate(int[] triangle) {
            Console.WriteLine(""+triangle[0]+","+triangle[1]+","+triangle[2]);
          });
      // test3 reads values with next(), so the ring is stepped back from index 0 first; the first
      // next() then yields the entry at index 0, as the assertions expect.
      r.reset(0);
      r.prev();
      // For a cell whose lower-left vertex is a in a 3-wide row, the expected triangles are (a,
      // a+1, a+4) and (a, a+4, a+3), with a taking the values 0, 1, 3 and 4 in turn.
      test3( 0, 1, 4, r);
      test3( 0, 4, 3, r);

      test3( 1, 2, 5, r);
      test3( 1, 5, 4, r);

      test3( 3, 4, 7, r);
      test3( 3, 7, 6, r);
      
      test3( 4, 5, 8, r);
      test3( 4, 8, 7, r);
    }

    /// <summary>
    /// Asserts that the next three values read from the ring are a, b and c, which moves the ring
    /// on by three.
    /// </summary>
    private void test3(int a, int b, int c, Ring<int> r)
    {
      Assert.AreEqual(a, r.next());
      Assert.AreEqual(b, r.next());
      Assert.AreEqual(c, r.next());
    }
  }
}
