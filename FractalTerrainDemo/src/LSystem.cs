/*
 * Grows a symbol string by rewriting rules and turns it into a triangle mesh of boxes and leaves.
 * Rules are kept per symbol in productions. iterate rewrites the whole word, choosing at random
 * among each symbol's alternatives, and adds every word to iterationHistory so that iterate_back
 * can return to an earlier one. getMesh interprets the current word: 'f' places a box and moves
 * forward, 'l' places a leaf without moving, brackets save and restore the state on positionStack,
 * and the six turn symbols change Euler angles by xAngle, yAngle or zAngle degrees.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Sharp3D.Math.Core;
using Aardvark.Sdk.UI;
using Aardvark.Sdk;


namespace FractalTerrainDemo
{
  public class LSystem
  {
    /// <summary>
    /// Position 0 is the drawing symbol, because getGeometric and create_arrays treat chars[0] as
    /// the box shape. It is declared before definedSystems, so static initialization sets it first.
    /// </summary>
    private static readonly char[] defaultChars = { 'f', 'l', '[', ']', '+', '-', '<', '>', '/', '\\' };

    private char[] chars;
    private string[][] rules;
    private string startingWord;
    private int iterationDepth;
    private List<string> iterationHistory;
    /// <summary>
    /// Maps each symbol to its alternative replacements; setLSystem overwrites entries but does not
    /// remove symbols left over from an earlier alphabet.
    /// </summary>
    private Dictionary<char, string[]> productions = new Dictionary<char, string[]>();
    private string currentWord = "";
    /// <summary>
    /// Holds the drawing states during interpretation; the top entry is the state currently being
    /// worked on.
    /// </summary>
    private Stack<Position> positionStack;
    private V3f startingPosition;
    /// <summary>
    /// Forward direction before rotation; appendObject moves along it by distance after each 'f'.
    /// </summary>
    public V3d upDirection;
    
    private double distance;
    private double dimension;
    /// <summary>
    /// Turn steps in degrees for the symbol pairs '&lt;' '&gt;', '/' and backslash, and '+' '-'.
    /// </summary>
    public double xAngle, yAngle, zAngle;

    private Random randomGenerator;
    private V3f[] vertices;
    private V3f[] normals;
    private int[] triangles;
    private C4b[] colors;

    /// <summary>
    /// Next free slots in vertices and triangles; create_arrays sets both back to 0.
    /// </summary>
    private int currentVertexIndex;
    private int currentTriangleIndex;

    public LSystem()
      : this(3)
    {

    }

    
    /// <summary>
    /// setDefaultValues installs an alphabet in which 'f' stays 'f' and every other symbol is
    /// erased, and the loop then rewrites that many times. Inside the loop iterationDepth is the
    /// parameter, not the field, which start and addWord have already changed.
    /// </summary>
    public LSystem(int iterationDepth)
    {
      this.iterationDepth = iterationDepth;
      randomGenerator = new Random();
      iterationHistory = new List<string>();
      setDefaultValues();
      start();
      for (int i = 0; i < iterationDepth; i++)
      {
        iterate();
      }
    }
    /// <summary>
    /// Runs with zero rewriting steps and then replaces the rules. Because setLSystem ends with
    /// start, the result holds only startingWord until iterate is called.
    /// </summary>
    public LSystem(char[] v, string[][] rules, string startingWord)
      : this(0)
    {
      setLSystem(v, rules, startingWord);
    }
    /// <summary>
    /// Builds a new instance from a predefined system's alphabet, rules and starting word, with its
    /// own word, history and random generator. An index outside 0 to 2 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static LSystem get_system(int index)
    {
      return new LSystem(definedSystems[index].chars, definedSystems[index].rules, definedSystems[index].startingWord);
    }

    public V3f StartingPosition
    {
      get
      {
        return startingPosition;
      }
      set
      {
        startingPosition = value;
      }
    }
    /// <summary>
    /// Segment length: the height of each box and the step taken after each 'f'.
    /// </summary>
    public double Size
    {
      get
      {
        return distance;
      }
      set
      {
        distance = value;
      }
    }
    /// <summary>
    /// Half-width of the box; a leaf's half-diagonal is five times this value.
    /// </summary>
    public double Dimension{
      get{
        return dimension;
      }
      set{
        dimension = value;
      }
    }


    /// <summary>
    /// Leaves exactly one state on the stack: the starting position with all angles at 0.
    /// </summary>
    private void init_stack()
    {
      if (positionStack == null)
      {
        positionStack = new Stack<Position>();
      }
      else
      {
        positionStack.Clear();
      }

      Position currentPosition = new Position();
      currentPosition.currentPosition = startingPosition;
      currentPosition.xAngle = 0;
      currentPosition.yAngle = 0;
      currentPosition.zAngle = 0;
      positionStack.Push(currentPosition);
    }


    private void setDefaultValues()
    {
      
      upDirection = new V3d(0, 1, 0);
     
      init_stack();
      xAngle = 22;
      yAngle = 22;
      zAngle = 22;
      distance = 10;
      dimension = 1;
      setLSystem(LSystem.defaultChars,
                                              new string[][]{new string[]{"f"}},
                                              "f");
    }

    public void setLSystem(char[] chars, string[][] rules, string startingWord)
    {
      setLSystem(chars, rules, startingWord, 5);
    }
    private void setLSystem(char[] chars, string[][] rules, string startingWord, int defaultIterations)
    {
      // Each rule list belongs to the symbol at the same index, so there can be no more lists than
      // symbols.
      if (chars.Length < rules.Length)
      {
        throw new Microsoft.DirectX.Direct3D.InvalidCallException("Chars must be bigger than rules");
      }
      this.chars = chars;
      // Symbols past the last rule list get a single empty replacement and vanish on the next
      // iterate; the default setup, for example, maps 'f' to "f" and erases the other nine
      // symbols.
      for (int i = 0; i < chars.Length; i++)
      {
        if (i < rules.Length)
        {
          add(chars[i], rules[i]);
        }
        else
        {
          add(chars[i], new string[] { "" });
        }
      }
      this.rules = rules;
      this.startingWord = startingWord;
      this.iterationDepth = defaultIterations;
      // start then resets the depth, word and history to the starting word.
      start();
    }

    /// <summary>
    /// Replaces any existing entry, so the last call for a symbol wins.
    /// </summary>
    public void add(char character, string[] rules)
    {
      if (productions.ContainsKey(character))
      {
        productions.Remove(character);
      }

      productions.Add(character, rules);

    }
    /// <summary>
    /// Rewrites every symbol in parallel into a new word. A symbol missing from productions
    /// throws KeyNotFoundException.
    /// </summary>
    public void iterate()
    {
      string newWord = "";
      Console.WriteLine("Starting with " + currentWord);
      for (int i = 0; i < currentWord.Length; i++)
      {
        // Next(0, n) returns 0 to n-1, so each alternative is equally likely. An empty list still
        // yields index 0, which is out of range.
        string[] actions = productions[currentWord[i]];
        int j = randomGenerator.Next(0, actions.Length);
        newWord += actions[j];
      }
      currentWord = newWord;
      addWord(currentWord);
    }
    public void iterate_back()
    {
      // With only the starting word stored, the depth drops to 0 and the lookup below at index -1
      // throws ArgumentOutOfRangeException.
      iterationDepth--;

      Console.WriteLine("Going back to iterationdepth " + iterationDepth);

      // After the decrement the depth counts the words up to the previous one, the last of which
      // is at that count less one.
      currentWord = iterationHistory[iterationDepth - 1];
      Console.WriteLine("New Word: " + currentWord);
    }


    /// <summary>
    /// Keeps iterationDepth equal to the number of stored words while only start and iterate run,
    /// which the lookup in iterate_back relies on.
    /// </summary>
    private void addWord(string word)
    {
      Console.WriteLine("Adding " + word + ", on iterationdepth " + iterationDepth);
      iterationHistory.Add(word);
      iterationDepth++;
    }
    public void start()
    {
      // The history restarts with the starting word, so that iterate_back stays within this run.
      iterationHistory.Clear();
      currentWord = startingWord;
      iterationDepth = 0;
      addWord(currentWord);
    }
    public string getCurrentWord()
    {
      return currentWord;
    }

   
    /// <summary>
    /// Example: 22 degrees gives 22 * π / 180 ≈ 0.384 radians.
    /// </summary>
    private double deg2rad(double degrees)
    {
      return (degrees * Math.PI) / 180.0f;
    }
    /// <summary>
    /// This is a value type, so pop, edit and push work on copies, and a state saved by '[' is not
    /// changed by later turns.
    /// </summary>
    struct Position
    {
      public V3f currentPosition;
      public double xAngle, yAngle, zAngle;
      public int[] lastTriangles;
    }



    private void create_arrays()
    {
      // Both sizes come from chars[0], so every symbol reserves the box's 8 vertices and 36
      // indices. The word "f[+f]l", for example, reserves 48 and 216, which is never less than
      // appendObject writes.
      LSystemObject objForF = getGeometric(chars[0]);
      int numberOfFVertices = objForF.vertices.Length;
      int numberOfFTriangleIndices = objForF.triangleIndices.Length;

      LSystemObject objForNotF = getGeometric(chars[0]);
      int numberOfNotFVertices = objForNotF.vertices.Length;
      int numberOfNotFTriangleIndices = objForNotF.triangleIndices.Length;


      int numberOfVertices = 0;
      int numberOfTriangleIndices = 0;

      for (int i = 0; i < currentWord.Length; i++)
      {
        if (currentWord[i] == chars[0])
        {
          numberOfVertices += numberOfFVertices;
          numberOfTriangleIndices += numberOfFTriangleIndices;
        }
        else
        {
          numberOfVertices += numberOfNotFVertices;
          numberOfTriangleIndices += numberOfNotFTriangleIndices;
        }
      }

      // Colors and normals share the vertex count because appendObject writes all three at the
      // same index.
      vertices = new V3f[numberOfVertices];
      triangles = new int[numberOfTriangleIndices];
      colors = new C4b[vertices.Length];
      normals = new V3f[vertices.Length];

      currentTriangleIndex = 0;
      currentVertexIndex = 0;
    }


    private void interpret_current_word()
    {
      // Must run before create_arrays and the loop, so that every interpretation starts from
      // startingPosition with zero angles.
      init_stack();
      create_arrays();
      
      M44d orientation;
      
      
      for (int i = 0; i < currentWord.Length; i++)
      {
        // Each symbol pops the current state and edits the copy, and the push after the switch
        // puts it back. Symbols with no case, such as 'A', leave the state unchanged.
        Position lastPosition = positionStack.Pop();
        switch (currentWord[i])
        {
          case 'f':
            // Rotations about x, then y, then z by the accumulated angles, built from scratch for
            // each symbol rather than composed with the previous orientation.
            orientation = M44d.Rotation(new V3d(1, 0, 0), deg2rad(lastPosition.xAngle))
              * M44d.Rotation(new V3d(0, 1, 0), deg2rad(lastPosition.yAngle))
              * M44d.Rotation(new V3d(0, 0, 1), deg2rad(lastPosition.zAngle));
            // Only 'f' keeps the returned state, so the next symbol starts at the top of this box.
            lastPosition = appendObject('f', lastPosition, orientation);
            break;
          case 'l':
            orientation = M44d.Rotation(new V3d(1, 0, 0), deg2rad(lastPosition.xAngle))
              * M44d.Rotation(new V3d(0, 1, 0), deg2rad(lastPosition.yAngle))
              * M44d.Rotation(new V3d(0, 0, 1), deg2rad(lastPosition.zAngle));
            // The leaf is placed but the moved position is discarded, so 'l' does not advance.
            appendObject('l', lastPosition, orientation);
            break;

          case '[':
            // Together with the push after the switch, this leaves two copies on top; the upper
            // copy is edited until ']'.
            positionStack.Push(lastPosition);
            break;

          case ']':
            // Drops the state built since '[' and restores the copy beneath it. A ']' with no
            // matching '[' empties the stack, and this Pop then throws InvalidOperationException.
            lastPosition = positionStack.Pop();
            break;

          case '+':
            lastPosition.zAngle += zAngle;
            break;

          case '-':
            lastPosition.zAngle -= zAngle;
            break;

          case '<':
            lastPosition.xAngle -= xAngle;
            break;

          case '>':
            lastPosition.xAngle += xAngle;
            break;

          case '/':
            lastPosition.yAngle -= yAngle;
            break;

          case '\\':
            lastPosition.yAngle += yAngle;
            break;
        }
        positionStack.Push(lastPosition);
      }
    }



    private Position appendObject(char type, Position currentPosition, M44d orientation)
    {
      LSystemObject obj = getGeometric(type);

      int vertexStartIndex = currentVertexIndex;
      for (int i = 0; i < obj.vertices.Length; i++)
      {
        int vertexId = currentVertexIndex++;
        // Rotates the model-space vertex by orientation without translation, then offsets it to
        // the current position; normals are copied without rotation.
        vertices[vertexId] = M44d.TransformDir(orientation, obj.vertices[i].GetV3d()).GetV3f() + currentPosition.currentPosition;
        colors[vertexId] = obj.colors[i];
        normals[vertexId] = obj.normals[i];
      }

      for (int i = 0; i < obj.triangleIndices.Length; i++)
      {
        // Shape indices are local to the shape, and adding vertexStartIndex makes them point at
        // the copies just written.
        triangles[currentTriangleIndex++] = vertexStartIndex + obj.triangleIndices[i];
      }

      // With zero angles, distance 10 and up (0, 1, 0), the step is (0, 10, 0), exactly the box
      // height, so consecutive boxes join end to end.
      currentPosition.currentPosition += M44d.TransformDir(orientation, this.upDirection * distance).GetV3f();

      return currentPosition;
    }


    

    private struct LSystemObject
    {
      public V3f[] vertices;
      public V3f[] normals;
      public int[] triangleIndices;
      public C4b[] colors;
    }
    private LSystemObject getGeometric(char symbol)
    {

      LSystemObject obj = new LSystemObject();
      if (symbol == chars[0])
      {
        // A box of half-width dimension from y = 0 up to y = distance, with bottom corners 0 to 3
        // and top corners 4 to 7 directly above them.
        obj.vertices = new V3f[]{
                    new V3f(dimension, 0, dimension), //0
                    new V3f(dimension, 0, -dimension), //1
                    new V3f(-dimension, 0, -dimension), //2
                    new V3f(-dimension, 0, dimension), //3
                    
                    
                    new V3f(dimension, distance, dimension), //4
                    new V3f(dimension, distance, -dimension), //5
                    new V3f(-dimension, distance, -dimension), //6
                    new V3f(-dimension, distance, dimension), //7
        };
        obj.colors = new C4b[obj.vertices.Length];
        for (int i = 0; i < obj.colors.Length; i++)
        {
          obj.colors[i] = C4b.Black;
        }

        // Twelve triangles, two per face: bottom, four sides and top.
        obj.triangleIndices = new int[]{
          0, 1, 2,
          2, 3, 0,
          0, 1, 5,
          5, 4, 0,
          1, 5, 6,
          6, 2, 1,
          2, 6, 7,
          7, 3, 2,
          7, 3, 0,
          0, 4, 7,
          4, 5, 6,
          6, 7, 4
        };

        // Top corners reuse the normal of the bottom corner below them. Bottom corners have y = 0,
        // so every normal lies in the xz plane; (1, 0, 1), for example, normalizes to about
        // (0.707, 0, 0.707).
        obj.normals = new V3f[obj.vertices.Length];
        for (int i = 0; i < obj.vertices.Length; i++)
        {
          if (i < 4)
          {
            obj.normals[i] = obj.vertices[i].Normalized();
          }
          else
          {
            obj.normals[i] = obj.vertices[i - 4].Normalized();
          }
        }
      }
      else
      {
        // The leaf is a flat diamond in the xz plane with corners at five times dimension along ±x
        // and ±z, drawn as two triangles.
        double dim = dimension * 5;
        obj.vertices = new V3f[]{
          new V3f(-dim, 0, 0),
          new V3f(0, 0, dim),
          new V3f(dim, 0, 0),
          new V3f(0, 0, -dim)
        };
        obj.colors = new C4b[obj.vertices.Length];
        for (int i = 0; i < obj.colors.Length; i++)
        {
          obj.colors[i] = C4b.Green;
        }

        obj.triangleIndices = new int[]{
          0, 1, 2,
          2, 3, 0
        };
        obj.normals = new V3f[obj.vertices.Length];
        for (int i = 0; i < obj.vertices.Length; i++)
        {
          if (i < 4)
          {
            obj.normals[i] = obj.vertices[i].Normalized();
          }
        }
      }
      return obj;

    }

    private void calculate_normals()
    {
      normals = new V3f[vertices.Length];
      for (int i = 0; i < normals.Length; i++)
      {

      }
    }

    /// <summary>
    /// Reinterprets the current word on every call and assigns the newly allocated arrays to the
    /// mesh, so a later call builds new arrays rather than altering these.
    /// </summary>
    public Mesh getMesh()
    {
      interpret_current_word();


      Mesh mesh = new Mesh {
        indexArray = triangles,
        vertexArray = vertices,
        colorArray = colors,
        normalArray = normals,
        primitiveMode = PrimitiveMode.TriangleList,
        setup = delegate (Device device)
        {
          device.RenderState.FillMode = FillMode.Solid;
          // With culling off, triangles are visible from both sides whatever their winding.
          device.RenderState.CullMode = Cull.None;
          device.RenderState.Lighting = true;
        }
      };

      return mesh;
    }

    /// <summary>
    /// Built during static initialization, and each entry holds only its starting word until
    /// iterated. Rule lists pair with alphabet entries by position, and each doubled backslash in a
    /// literal is a single backslash, the y-turn symbol. The third system adds 'A', which its rules
    /// expand but interpretation ignores.
    /// </summary>
    private static LSystem[] definedSystems = {
      new LSystem(LSystem.defaultChars,
                 new string[][]{new string[]{"f\\\\f[-fl]", "f[-fl]"},
                                new string[]{"l"},
                                new string[]{"["},
                                new string[]{"]"},
                                new string[]{"+"},
                                new string[]{"-"},
                                new string[]{"<"},
                                new string[]{"\\"},
                                new string[]{"/"},
                                new string[]{"/"}},
                 "fff"),
      new LSystem(LSystem.defaultChars,
                 new string[][]{new string[]{"ff+[+\\f-/f-/f]-[-/f+\\f+\\f]"},
                                new string[]{"l"},
                                new string[]{"["},
                                new string[]{"]"},
                                new string[]{"+"},
                                new string[]{"-"},
                                new string[]{"<"},
                                new string[]{">"},
                                new string[]{"/"},
                                new string[]{"\\"}},
                  "f"),
      new LSystem(new char[] { 'f', 'l', '[', ']', '+', '-', '<', '>', '/', '\\', 'A'},
                    new string[][]{    new string[]{"ff", "f"},
                                        new string[]{"l"},
                                        new string[]{"["},
                                        new string[]{"]"},
                                        new string[]{"+"},
                                        new string[]{"-"},
                                        new string[]{"<"},
                                        new string[]{">"},
                                        new string[]{"/"},
                                        new string[]{"\\"},
                                       new string[]{"f//[++Al]f\\\\[--Al]//+A"}
                    },
                    "A")
  };
  }
}
