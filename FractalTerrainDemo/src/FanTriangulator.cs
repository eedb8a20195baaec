using System;
using System.Collections.Generic;
using NUnit.Framework;


namespace FractalTerrainDemo {
	/// <summary>
	/// use the first vertex of each polygon as the apex for all other triangles in this polygon
	/// </summary>
	class FanTriangulator : Triangulator {
		/// <summary>
		/// Each polygon of n indices gives n-2 triangles sharing polygon[0]; a 6-index polygon
		/// yields 4 triangles, 12 indices.
		/// </summary>
		public override int[] triangulate(System.Collections.Generic.List<int[]> polygons) {
			if (polygons == null) {
				// Null input is reported as NullReferenceException on purpose, and the test relies
				// on that exact type.
				throw new NullReferenceException("FanTriangulator.triangulate: polygons must not be null!");
			}
			// An empty polygon list yields an empty array rather than null.
			if (polygons.Count == 0) return new int[0];

			List<int[]> triangles = new List<int[]>();
			int trianglesLen = 0;

			foreach (int[] polygon in polygons) {
				// A polygon with fewer than 3 indices aborts the whole call, even if earlier
				// polygons were valid.
				if (polygon.Length < 3) {
					throw new FormatException("FanTriangulator.triangulate: polygons must have at least 3 indices");
				}

				// add the first triangle of the polygon
				// and save the last index for subsequent triangles
				int[] triangle = new int[] { polygon[0], polygon[1], polygon[2] };
				triangles.Add(triangle);
				trianglesLen++;

				if (polygon.Length != 3) {
					int lastIndex = polygon[2];
					for (int i = 3; i < polygon.Length; i++) {
						// The third element assigns lastIndex before the next pass, so {0,1,2,3}
						// gives (0,1,2) then (0,2,3).
						int[] nextTriangle = new int[] { polygon[0], lastIndex, lastIndex = polygon[i] };
						triangles.Add(nextTriangle);
						trianglesLen++;
					}
				}
			}

			// The result is flat, three indices per triangle in input order, with the winding of
			// the source polygon kept.
			int[] triVec = new int[trianglesLen * 3];

			int index = 0;
			foreach (int[] tri in triangles) {
				triVec[index++] = tri[0];
				triVec[index++] = tri[1];
				triVec[index++] = tri[2];
			}

			return triVec;
		}

	}

    [TestFixture]
	public class FanTriangulatorTest {
		[Test]
		public void triangulate() {
			FanTriangulator ft = new FanTriangulator();
			List<int[]> l = null;
			try {
				ft.triangulate(l);
				Assert.Fail("NullReferenceExeption expected!");
			} catch (NullReferenceException) {
			}

			l = new List<int[]>();
			int[] hexagon1 = new int[] { 0, 1, 2, 3, 4, 5 };
			l.Clear();
			l.Add(hexagon1);
			// The same array twice must give the same triangles twice, with no deduplication.
			l.Add(hexagon1); // add same polygon to polygons list twice
			int[] expectedForHexagon = new int[] { 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5, 0, 1, 2, 0, 2, 3, 0, 3, 4, 0, 4, 5 };

			Assert.AreEqual(expectedForHexagon, ft.triangulate(l), "triangulation of a hexagon");

			int[] triangle1 = new int[] { 0, 1, 2 };
			int[] triangle2 = new int[] { 6, 7, 8 };
			l.Clear();
			l.Add(triangle1);
			l.Add(triangle2);

			int[] expectedForTriangles = new int[] { 0, 1, 2, 6, 7, 8 };

			Assert.AreEqual(expectedForTriangles, ft.triangulate(l), "triangulation of 2 triangles");

			int[] polyWithTwoIndices = new int[] { 9, 10 };
			l.Add(polyWithTwoIndices);

			// assert FormatException is thrown if one polygon has less than 3 indices
			try {
				ft.triangulate(l);
				Assert.Fail("triangulation of polys with less than 3 indices is expected to throw Exeption!");
			} catch (FormatException) {
			}

			// assert result with empty list parameter
			l.Clear();
			Assert.AreEqual(new int[0], ft.triangulate(l), "triangulation of empty polygon list");
		}
	}
}
